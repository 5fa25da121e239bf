using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

namespace ZalsaRix.Fbx
{
	/// <summary>
	/// Holds one imported material's colours, unshaded flag and textures; the material key built
	/// from these decides which models share one final material.
	/// </summary>
	public class MaterialData
	{
		/// <summary>
		/// Regex for material properties. The following capture groups (counting from 1) are significant:
		/// Group 1: the material's unique id
		/// Group 2: the name of the material (which may be blank)
		/// Group 3: the emissive color of the material
		/// Group 4: the diffuse color of the material
		/// </summary>
		public const string REGEX = @"Material: (\d*), ""Material::([^""]*)"", ""[\s\S]*?""Emissive"", ""Vector3D"", ""Vector"", """",(.*)[\s\S]*?""Diffuse"", ""Vector3D"", ""Vector"", """",(.*)";

		/// <summary>
		/// Regex for the connections between a material id and a mesh id. 
		/// Group 1: the material id
		/// Group 2: the mesh id
		/// </summary>
		public const string MATERIAL_CONNECTION_REGEX = @";Material::.*\n.*C: ""OO"",(\d*),(\d*)";

		public bool unshaded;
		public Color color;
		public Color emissive;

		//mesh data holds a reference to the keys for these:
		public TextureAtlas textureAtlas;
		public bool diffuseHasAlpha;
		public TextureKey textureKey;

		private MaterialKey _materialKey;
		/// <summary>
		/// The key is built on first read and never rebuilt, so unshaded, colours, diffuseHasAlpha,
		/// textureKey and textureAtlas must all be set before the first read.
		/// </summary>
		public MaterialKey materialKey
		{
			get
			{
				if (_materialKey == null)
				{
					_materialKey = new MaterialKey(this);
				}

				return _materialKey;
			}
		}

		public MaterialData()
		{
		}

		public MaterialData(string name, Color emissive, Color diffuse)
		{
			color = diffuse;
			this.emissive = emissive;
			// Any material whose name contains "unshaded" anywhere counts as unshaded; the match
			// is case-sensitive.
			if (name.Contains("unshaded"))
			{
				unshaded = true;
			}
		}

		internal void SetTexture(Texture texture, string type)
		{
			if (textureKey == null)
			{
				textureKey = new TextureKey();
			}

			// Only a diffuse texture with alpha marks the material as transparent; alpha in any
			// other texture type is ignored.
			if (type == MeshStore.DiffuseColor && texture.hasAlpha)
			{
				diffuseHasAlpha = true;
			}

			// A second texture of the same type replaces the first, so each type holds at most one
			// texture.
			textureKey.textureByType[type] = texture;
		}

		internal void SetLayeredTexture(LayeredTexture layeredTexture, string type)
		{
			if (textureKey == null)
			{
				textureKey = new TextureKey();
			}

			if (type == MeshStore.DiffuseColor && layeredTexture.texture.hasAlpha)
			{
				diffuseHasAlpha = true;
			}

			textureKey.textureByType[type] = layeredTexture.texture;
		}

		/// <summary>
		/// Two keys are equal when they have the same texture types and the same path for each
		/// type, even if the texture objects differ.
		/// </summary>
		public class TextureKey
		{
			public Dictionary<string, Texture> textureByType = new Dictionary<string, Texture>();

			public override bool Equals(object obj)
			{
				TextureKey key = obj as TextureKey;
				if (key == null)
					return false;

				if (!new HashSet<string>(textureByType.Keys).SetEquals(key.textureByType.Keys))
				{
					return false;
				}

				foreach (string type in textureByType.Keys)
				{
					if (textureByType[type].path != key.textureByType[type].path)
					{
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Every key lands in one hash bucket, so dictionary lookups on TextureKey fall back to
			/// a linear Equals scan; this stays correct, but lookups get slower as keys grow.
			/// </summary>
			public override int GetHashCode()
			{
				//since equals will always be true if two objects have the same textures, 
				//we can simply return the same value here for each object to make equals work
				return 0;
			}

			public override string ToString()
			{
				string s = "Texture atlas = ";
				foreach (string type in textureByType.Keys)
				{
					s += type + ": " + textureByType[type].path + ", ";
				}

				return s;
			}
		}

		/// <summary>
		/// Several immutable values that will be the same in many MaterialData instances, and be referenced in a hashtable to see which materials should be grouped together.
		/// </summary>
		public class MaterialKey
		{
			public bool unshaded;
			public Color color;
			public Color emissive;
			public HashSet<string> textureTypes;
			public bool diffuseHasAlpha;
			//the MeshStore handles texture dimensions for us, so we can reference the actual atlas here
			public TextureAtlas textureAtlas;

			/// <summary>
			/// The source's textureKey must not be null, or reading its keys throws here.
			/// </summary>
			public MaterialKey(MaterialData md)
			{
				unshaded = md.unshaded;
				color = md.color;
				emissive = md.emissive;
				diffuseHasAlpha = md.diffuseHasAlpha;
				textureTypes = new HashSet<string>(md.textureKey.textureByType.Keys);
				textureAtlas = md.textureAtlas;
				// A null atlas is only logged, so such keys can still be built and compared.
				if (md.textureAtlas == null)
				{
					Debug.LogError("Error: Texture atlas should not be null when comparing MaterialKeys");
				}
			}

			public override bool Equals(object obj)
			{
				MaterialKey key = obj as MaterialKey;
				if (key == null)
					return false;

				// The atlas is compared by reference, so two materials share a key only if they
				// point at the same atlas object.
				return unshaded == key.unshaded && color == key.color && emissive == key.emissive &&
				       textureAtlas == key.textureAtlas && textureTypes.SetEquals(key.textureTypes) &&
				       diffuseHasAlpha == key.diffuseHasAlpha;
			}

			/// <summary>
			/// The hash leaves out the atlas and diffuseHasAlpha; this stays consistent with Equals
			/// because equal keys still hash alike.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = 17;
				hash = hash * 23 + color.GetHashCode();
				hash = hash * 23 + emissive.GetHashCode();
				hash = hash * 23 + (unshaded ? 1 : 0);

				// Type hashes are combined without regard to order, so equal sets hash alike.
				int typesHash = 0;
				foreach (string type in textureTypes)
				{
					typesHash ^= type.GetHashCode();
				}
				hash = hash * 23 + typesHash;

				return hash;
			}

			public override string ToString()
			{
				return "Material with Color = " + color + ", Emissive = " + emissive + ", Texture = " + textureAtlas.GetHashCode() +
				       ", with alpha? = " + diffuseHasAlpha + ", Unshaded = " + unshaded;
			}
		}
	}
}
