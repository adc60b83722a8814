/*
 * Concrete empty subclass so Unity can attach the abstract cylinder-target behaviour.
 */
namespace Vuforia
{
    public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
    }
}
