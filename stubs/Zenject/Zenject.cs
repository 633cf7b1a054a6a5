// Stand-in for the Zenject dependency injection library: bindings from a prefab as single
// instances, and injection of [Inject] fields, the container itself included.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }

    public class MonoInstaller<T> : MonoBehaviour
    {
        [Inject]
        protected DiContainer Container;

        public virtual void InstallBindings()
        {
        }
    }

    public class DiContainer
    {
        readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();
        readonly Dictionary<GameObject, GameObject> instances = new Dictionary<GameObject, GameObject>();

        public Transform DefaultParent { get; set; }

        public Binder Bind<TContract>()
        {
            return new Binder { container = this, contract = typeof(TContract), concrete = typeof(TContract) };
        }

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        object Resolve(Type type)
        {
            // An unbound contract throws KeyNotFoundException here, where Zenject throws its own
            // ZenjectException.
            return type == typeof(DiContainer) ? this : bindings[type]();
        }

        public void Inject(object target)
        {
            // Only [Inject] fields are filled; Zenject also injects marked properties and methods.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(InjectAttribute)))
                    {
                        f.SetValue(target, Resolve(f.FieldType));
                    }
                }
            }
        }

        public void InjectGameObject(GameObject gameObject)
        {
            // Only components on this object are injected, not those of its children as in
            // Zenject.
            foreach (Component component in gameObject.GetComponents<MonoBehaviour>())
            {
                Inject(component);
            }
        }

        // The prefab is instantiated once, under DefaultParent, then injected and activated.
        GameObject InstanceOf(GameObject prefab)
        {
            if (!instances.TryGetValue(prefab, out GameObject instance))
            {
                instance = instances[prefab] = UnityEngine.Object.Instantiate(prefab, DefaultParent);
                InjectGameObject(instance);
                instance.SetActive(true);
            }
            return instance;
        }

        public class Binder
        {
            internal DiContainer container;
            internal Type contract, concrete;
            GameObject prefab;

            public Binder To<TConcrete>()
            {
                concrete = typeof(TConcrete);
                return this;
            }

            public Binder FromPrefab(GameObject prefab)
            {
                this.prefab = prefab;
                return this;
            }

            public void AsSingle()
            {
                container.bindings[contract] = () => container.InstanceOf(prefab).GetComponent(concrete);
            }
        }
    }
}
