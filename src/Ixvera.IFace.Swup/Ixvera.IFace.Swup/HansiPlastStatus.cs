/*
 * Names the five values ISoftwareUpgradeControl.GetHansiPlastStatus can return; None is the zero
 * default.
 */
namespace Ixvera.IFace.Swup
{
    public enum HansiPlastStatus {
        None,
    
        Upgrade,
    
        Downgrade,
    
        Recovery,
    
        Virus,
    }
}
