using Meve.Collections;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.General.ViewPools
{
    /// <summary>
    /// Allows to create many views using a single prefab, repeatedly.
    /// It's also a world service you can use to get these views.
    /// </summary>
    public class ViewPool : MonoBehaviourService
    {
        private Dictionary<Type, GameObject> _templates = new Dictionary<Type, GameObject>();
        /// <summary>
        /// Free views are grouped by their runtime type; missing keys get an empty list
        /// automatically.
        /// </summary>
        private DefaultDict<Type, List<IPoolable>> _free = new DefaultDict<Type, List<IPoolable>>(_ => new List<IPoolable>());

        [ReorderableList]
        public GameObject[] templates;

        private ViewSystem ViewSystem { get; set; }

        public override void OnInitialize()
        {
            ViewSystem = Services.Get<ViewSystem>();
            ScanTemplates();
        }

        /// <summary>
        /// Templates are keyed by the type of the first IPoolable component found, so Loan&lt;T&gt;
        /// must ask for that exact type, not a base type.
        /// </summary>
        private void ScanTemplates()
        {
            foreach (GameObject obj in templates)
            {
                IPoolable poolable = obj.GetComponent<IPoolable>();
                if (poolable == null)
                {
                    throw new InvalidOperationException($"Prefab {obj.name} doesn't have a poolable View component, can't use as ViewPool template.");
                }
                // A second prefab with the same view type replaces the earlier one.
                _templates[poolable.GetType()] = obj;
            }
        }

        /// <summary>
        /// Loans a view out from the pool.
        /// You need to Return it back once it's no longer needed.
        /// </summary>
        /// <typeparam name="T">Type of View to take out, must be an IPoolable.</typeparam>
        public T Loan<T>() where T : IPoolable
        {
            // Views are used last in, first out; when the list is empty exactly one new view is
            // made.
            var freeViews = _free[typeof(T)];
            if (freeViews.Count == 0)
            {
                AllocateNew<T>(freeViews);
            }
            IPoolable poolable = freeViews[freeViews.Count - 1];
            freeViews.RemoveAt(freeViews.Count - 1);
            // Setting Pool marks the view as loaned out, which Return on the extension checks.
            poolable.Pool = this;
            poolable.gameObject.SetActive(true);
            return (T)poolable;
        }

        /// <summary>
        /// Allocates a view from the pool and binds it to the given model model, preparing it for use.
        /// You can bind multiple models later or unbind the model manually if you need this ability.
        /// Returns the View.
        /// </summary>
        /// <typeparam name="T">Type of View to take out, must be an IPoolable.</typeparam>
        /// <param name="isMainView">Whether to consider this view the main view of the model.</param>
        public T LoanView<T>(Model model, bool isMainView = false) where T : View, IPoolable
        {
            var view = Loan<T>();
            // Binds without mounting, so the caller decides when the view mounts.
            ViewSystem.BindView(model, view, isMainView, mount:false);
            return view;
        }

        /// <summary>
        /// Returns the given view back into the pool and deactivates its game object.
        /// The view needs to be loaned out from this pool beforehand.
        /// </summary>
        /// <typeparam name="T">Type of the View being returned, must be an IPoolable</typeparam>
        public void Return<T>(T poolable) where T : IPoolable
        {
            // The view is deactivated and discarded at once, then filed under its runtime type so
            // Loan of that type can reuse it.
            poolable.Pool = null;
            poolable.gameObject.SetActive(false);
            if (poolable is IView view)
            {
                view.Discard(animated: false);
            }
            _free[poolable.GetType()].Add(poolable);
        }

        /// <summary>
        /// Makes a certain amount of views of the given type immediately available.
        /// Use this to make sure there are views ready before you need to loan one out.
        /// </summary>
        /// <typeparam name="T">Type of views to pre-allocate, must be IPoolable.</typeparam>
        /// <param name="count">Amount of views to allocate</param>
        public void PreAllocate<T>(int count) where T : IPoolable
        {
            AllocateNew<T>(_free[typeof(T)], count);
        }

        /// <summary>
        /// Destroys all unused views of the given type that are at the moment stored in the pool.
        /// </summary>
        /// <typeparam name="T">Type of views to clean</typeparam>
        public void CleanUp<T>()
        {
            // Only free views are destroyed; views still loaned out stay alive.
            foreach (var view in _free[typeof(T)])
            {
                Destroy(view.gameObject);
            }
            _free[typeof(T)].Clear();
        }

        private void AllocateNew<T>(List<IPoolable> freeList, int count = 1) where T : IPoolable
        {
            GameObject template;
            try
            {
                // Turns the missing key into an ArgumentException naming the view type.
                template = _templates[typeof(T)];
            }
            catch (KeyNotFoundException)
            {
                throw new ArgumentException($"Don't have a template for views of type {typeof(T)}.");
            }

            for (int i = 0; i < count; ++i)
            {
                // New views start inactive under the default container and are turned on only when
                // loaned.
                var obj = Instantiate(template, ViewSystem.DefaultViewContainer, worldPositionStays:false);
                obj.name = typeof(T).Name + ":Pooled";
                obj.SetActive(false);

                var view = obj.GetComponent<T>();
                freeList.Add(view);
            }
        }
    }
}
