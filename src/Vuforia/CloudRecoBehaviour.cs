/*
 * Concrete empty subclass so Unity can attach the abstract cloud-recognition behaviour.
 */
namespace Vuforia
{
    public class CloudRecoBehaviour : CloudRecoAbstractBehaviour
    {
    }
}
