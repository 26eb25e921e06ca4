/*
 * Inspector component for a structure view that holds an optional Animator, a Python class name
 * for view logic, and named object references that class can reach.
 */
using UnityEngine;

namespace Slipways.General.Modding.API
{
    public class SWDynamicView : MonoBehaviour
    {
        [Header("Add a Unity Animator to animate the view based on the structure level.")]
        public Animator animator;

        [Header("Specify a Python class name for custom view logic:")]
        [Tooltip("The name of the Python class responsible for your view logic.")]
        public string pythonClass;

        /// <summary>
        /// Starts as an empty array rather than null, so it can be iterated with no null check.
        /// </summary>
        [Tooltip("If you add something named 'foo' here, your Python class will be able to access that object as 'self.foo'. You can do it for any subobject of the view.")]
        [NonReorderable]
        public SWScriptedViewReference[] references = new SWScriptedViewReference[0];
    }
}
