/*
 * Immutable value describing one variant of a base Unity material: the base, a hue shift, optional
 * main and pattern texture names and a desaturation amount. MeshStore uses instances as dictionary
 * keys to cache the materials it derives. Equals and GetHashCode together decide when two requests
 * share one derived material, and all five fields must match for that.
 */
using System;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    /// <summary>
    /// Encapsulates a set of mods to a base material. The base material, potentially a special material specific to DynamicMaterial, may be returned by <see cref="MeshStore.GetDynamicMaterial(UnityEngine.Material, float, string, string, float)"/>
    /// </summary>
    public class DynamicMaterialProps : IEquatable<object>
    {
        private UnityEngine.Material _material;
        private float _hueShift;
        private string _mainTex;
        private string _patternTex;
        private float _desaturated;

        public UnityEngine.Material material
        {
            get
            {
                return _material;
            }
        }
        public float hueShift
        {
            get
            {
                return _hueShift;
            }
        }
        public string mainTex
        {
            get
            {
                return _mainTex;
            }
        }
        public string patternTex
        {
            get
            {
                return _patternTex;
            }
        }

        public float desaturated
        {
            get
            {
                return _desaturated;
            }
        }

        /// <summary>
        /// Leaves desaturated at its default of 0, so these props compare equal to five-argument
        /// props that pass 0.
        /// </summary>
        public DynamicMaterialProps(UnityEngine.Material m, float hueShift, string mainTex, string patternTex)
        {
            this._material = m;
            this._hueShift = hueShift;
            this._mainTex = mainTex;
            this._patternTex = patternTex;
        }

        public DynamicMaterialProps(UnityEngine.Material m, float hueShift, string mainTex, string patternTex, float desaturated)
        {
            this._material = m;
            this._hueShift = hueShift;
            this._mainTex = mainTex;
            this._patternTex = patternTex;
            this._desaturated = desaturated;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DynamicMaterialProps;
            if (other == null)
                return false;

            // The material is compared with UnityEngine.Object equality and texture names by
            // string value. Floats must match exactly, so 0.1f and 0.1000001f make different keys.
            return mainTex == other.mainTex && hueShift == other.hueShift && material == other.material && patternTex == other.patternTex && desaturated == other.desaturated;
        }

        public override int GetHashCode()
        {
            //define relative value of all fields, which could impact finding a good material that exists for these params
            int hash = hueShift.GetHashCode();
            // The multiplication may overflow; in C#'s default unchecked context it wraps, which
            // does not matter for a hash.
            hash = hash * 3049 + material.GetHashCode();
            // A null texture name adds nothing, which agrees with Equals, where null equals only
            // null.
            if (mainTex != null)
            {
                hash = hash * 5039 + mainTex.GetHashCode();
            }

            if (patternTex != null)
            {
                hash = hash * 9719 + patternTex.GetHashCode();
            }

            hash = hash * 883 + desaturated.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return "Base material: {0}, hueShift: {1}, mainTex: {2}, patternTex: {3}, desaturated: {4}".Insert(material.name, hueShift, mainTex, patternTex, desaturated);
        }
    }
}
