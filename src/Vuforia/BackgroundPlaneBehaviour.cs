/*
 * Concrete empty subclass so Unity can attach the abstract background-plane behaviour.
 */
namespace Vuforia
{
    public class BackgroundPlaneBehaviour : BackgroundPlaneAbstractBehaviour
    {
    }
}
