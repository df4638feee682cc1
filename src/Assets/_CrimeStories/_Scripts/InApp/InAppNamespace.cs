// Only named in a using; nothing from it is used.
namespace Assets._CrimeStories._Scripts.InApp
{
}
