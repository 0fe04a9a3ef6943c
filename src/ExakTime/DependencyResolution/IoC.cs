using System;
using System.Collections.Generic;

namespace ExakTime.DependencyResolution
{
    /// <summary>
    /// A module registers the services of one part of the program.
    /// </summary>
    public interface IDependencyModule
    {
        void Load();
    }

    /// <summary>
    /// Holds the program's services, one registration a type.
    /// </summary>
    public static class IoC
    {
        private static readonly Dictionary<Type, object> Registrations = new Dictionary<Type, object>();

        public static void AddModule<T>() where T : IDependencyModule, new()
        {
            new T().Load();
        }

        public static void Register<T>(T instance)
        {
            Registrations[typeof(T)] = instance;
        }

        public static T Resolve<T>()
        {
            return (T)Registrations[typeof(T)];
        }
    }
}
