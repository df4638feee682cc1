/*
 * Empty marker interface that declares no members to implement.
 */
namespace Assets._CrimeStories._Scripts.UI.View
{
    public interface ISaveable
    {
    }
}
