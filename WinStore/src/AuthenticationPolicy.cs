/*
 * Authentication policy value passed with each web request; Normal is its one member.
 */
namespace WinStore.Identity
{
    public enum AuthenticationPolicy
    {
        Normal,
    }
}
