using Autofac;

namespace SOLROTIA.Core.IoC
{
    /// <summary>
    /// Holds the app's Autofac container; SetContainer must run before the first Resolve.
    /// </summary>
    public static class DependencyManager
    {
        private static IContainer _container;

        public static void SetContainer(IContainer container)
        {
            _container = container;
        }

        public static T Resolve<T>()
        {
            return _container.Resolve<T>();
        }
    }
}
