using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    /// <summary>
    /// One "Mesh" model node of an FBX file: its name and local transform, the geometries it owns
    /// and the materials connected to it. The position of a material in this model's list is its
    /// slot, the number the geometry's per-triangle material indices use.
    /// </summary>
    public class ModelData
    {
        public string name;
        public Vector3 translation;
        public Quaternion rotation;

        private List<Geometry> geometries = new List<Geometry>();
        private List<MaterialData> materials = new List<MaterialData>();
        private List<int> materialNumbers = new List<int>();

        /// <summary>
        /// translation is in file units and rotation in Euler degrees applied X, then Y, then Z.
        /// Mirroring in Z negates the translation's Z and the rotation's X and Y, as for the
        /// vertices and the animation curves.
        /// </summary>
        public ModelData(string name, Vector3 translation, Vector3 rotation, bool flipZ)
        {
            this.name = name;
            this.translation = new Vector3(translation.x, translation.y, flipZ ? -translation.z : translation.z) * FBXModel.ScaleFactor;
            Vector3 euler = flipZ ? new Vector3(-rotation.x, -rotation.y, rotation.z) : rotation;
            this.rotation = Utility.QuaternionAnyOrder(euler, Utility.RotSeq.zyx);
        }

        /// <summary>
        /// The geometry takes this model's name and transform, and every material already
        /// connected.
        /// </summary>
        internal void AssignGeometry(Geometry geometry)
        {
            geometries.Add(geometry);
            geometry.AssignModelData(this);
            foreach (int mNumber in materialNumbers)
            {
                geometry.AddMaterial(mNumber);
            }
        }

        /// <summary>
        /// mNumber is the material's index in the file's material list; the material takes the
        /// next slot of this model.
        /// </summary>
        internal void AddMaterial(MaterialData md, int mNumber)
        {
            materials.Add(md);
            materialNumbers.Add(mNumber);
            foreach (Geometry geometry in geometries)
            {
                geometry.AddMaterial(mNumber);
            }
        }

        /// <summary>
        /// Moves the uvs of every triangle drawn with md into td's place in the atlas.
        /// </summary>
        internal void UpdateTextureCoordsAndUvs(MaterialData md, TextureData td)
        {
            for (int slot = 0; slot < materials.Count; slot++)
            {
                if (materials[slot] == md)
                {
                    foreach (Geometry geometry in geometries)
                    {
                        geometry.UpdateUVs(slot, td);
                    }
                }
            }
        }

        internal void CacheAnimations(Dictionary<string, int> animOrderByName, Dictionary<string, int> animationLengths)
        {
            foreach (Geometry geometry in geometries)
            {
                geometry.CacheAnimations(animOrderByName, animationLengths);
            }
        }
    }
}
