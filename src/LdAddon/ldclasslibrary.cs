/*
 * Declares a public class in the LdAddon namespace that has no members.
 */
namespace LdAddon
{
    public class ldclasslibrary
    {
    }
}
