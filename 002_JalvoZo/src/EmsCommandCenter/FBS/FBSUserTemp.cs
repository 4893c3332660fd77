/*
 * Subclass of FbsUser that adds no members of its own.
 */
namespace EmsCommandCenter.FBS
{
    public class FbsUserTemp : JalvoZo.Models.FbsUser
    {
    }
}
