/*
 * A parameterless delegate returning a T; the out modifier makes it covariant in T.
 */
namespace LORVEVEX.Utility {
	public delegate T Supplier<out T>();
}
