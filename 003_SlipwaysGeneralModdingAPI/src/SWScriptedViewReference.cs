/*
 * Serializable key and object pair for SWDynamicView.references; Deconstruct allows var (key, obj)
 * = reference.
 */
using System;
using UnityEngine;

namespace Slipways.General.Modding.API
{
    [Serializable]
    public struct SWScriptedViewReference
    {
        public string key;
        public UnityEngine.Object referencedObject;

        public void Deconstruct(out string key, out UnityEngine.Object referencedObject) {
            key = this.key;
            referencedObject = this.referencedObject;
        }
    }
}
