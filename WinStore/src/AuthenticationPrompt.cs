/*
 * Sign-in prompt value passed with each web request; None is its one member.
 */
namespace WinStore.Identity
{
    public enum AuthenticationPrompt
    {
        None,
    }
}
