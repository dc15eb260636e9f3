/*
 * One settable flag, IsHidePopupsForDeepLinkActions, is all this interface requires.
 */
namespace PelvaTec.App.Interface
{
    public interface ICommonProperties
    {
        bool IsHidePopupsForDeepLinkActions { get; set; }
    }
}
