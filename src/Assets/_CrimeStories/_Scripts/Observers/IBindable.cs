/*
 * Something whose binding runs as a coroutine through an IEnumerator.
 */
using System.Collections;

namespace Assets._CrimeStories._Scripts.Observers
{
    public interface IBindable
    {
        IEnumerator Bind();
    }
}
