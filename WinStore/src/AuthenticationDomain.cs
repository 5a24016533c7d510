/*
 * Authentication domain value passed with each web request; Other is its one member.
 */
namespace WinStore.Identity
{
    public enum AuthenticationDomain
    {
        Other,
    }
}
