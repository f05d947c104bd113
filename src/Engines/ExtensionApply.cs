namespace Lornezo.Engines
{
    public static partial class Extension
    {
        /// <summary>
        /// Runs the action on the object and hands the same object back, so a view can be set up
        /// inside an initializer.
        /// </summary>
        public static T Apply<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
