/*
 * Generic contract for copying an object into an out parameter of type T.
 */
namespace WelnoVia
{
    public interface ICopiable<T>
    {
        void CopyTo(out T copy);
    }
}
