using System;
using System.Reflection;
using System.Collections.Generic;
namespace Sydera.Nepma {
    /// <summary>
    /// Allows extracting <typeparamref name="TaskManager" /> object from <typeparamref name="Assembly"></typeparamref>
    /// with ease.
    /// </summary>
    public static class TaskLoader {
        /// <summary>
        /// Retrieve the entire <typeparamref name="TaskManager"></typeparamref> Object, containing all the task in ready to
        /// launch format.
        /// </summary>
        /// <param name="assembly">Assembly.</param>
        public static TaskManager GetTaskManagerFromAssembly(Assembly assembly) {
            // The loaded tasks are added as one group, so the manager receives them in the sorted
            // order produced below.
            TaskManager tm = new TaskManager();
            tm.AddGroup(GetTasksFromAssembly(assembly));
            return tm;
        }


        public static TaskBase[] GetTasksFromAssembly(Assembly assembly) {
            // Only types that derive from TaskBase are instantiated; unrelated types in the
            // assembly are ignored.
            Type[] types = GetSubClasses(
                assembly,
                typeof(TaskBase)
            );

            List<TaskBase> res = new List<TaskBase>();
            foreach (Type t in types) {
                // Each found type must have a public parameterless constructor, or CreateInstance
                // throws and no manager is built.
                res.Add(Activator.CreateInstance(t) as TaskBase);
            }

            // Sort relies on TaskBase's default comparison; it throws if TaskBase does not
            // implement IComparable.
            res.Sort();
            return res.ToArray();
        }

        private static Type[] GetSubClasses(Assembly asm, Type baseClassType) {
            List<Type> types = new List<Type>();
            // GetTypes can throw ReflectionTypeLoadException when some types in the assembly fail
            // to load.
            foreach (Type item in asm.GetTypes()) {
                // IsSubclassOf is false for TaskBase itself, and abstract subclasses cannot be
                // created, so neither is ever instantiated.
                if (item.IsSubclassOf(baseClassType) && !item.IsAbstract) {
                    types.Add(item);
                }
            }
            return types.ToArray();
        }


    }
}
