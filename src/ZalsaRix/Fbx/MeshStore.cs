/*
 * Loads PNG textures from disk, builds the materials that FBX models render with, and caches
 * hue-shifted or retextured copies of them. LoadVanillaTextures, or ReadAllTexturesIn followed by
 * StoreTextures, fills textureSingles by texture name. That must happen before CombineTextures,
 * because both of its atlas paths look textures up there. CombineTextures then walks every model's
 * materials, groups their textures into atlases, creates Standard, UI and UIMaskable variants per
 * distinct MaterialKey and hands them to the model. GetDynamicMaterial derives cached copies from
 * those materials, and ClearStore destroys everything so the sequence can run again.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace ZalsaRix.Fbx
{
	/// <summary>
	/// Indexes the meshes by their unique ids.
	/// </summary>
	public class MeshStore : MonoBehaviour
	{
		public static void Log(string s)
		{
			FBXImporter.Log(s);
		}

		/// <summary>
		/// Set by CombineTextures and emptied by ClearStore.
		/// </summary>
		public Dictionary<string, FBXModel> fbxModelById;

		//the dimensions of the texture atlas, in pixels
		private int atlasSize;
		//list of existing texture atlases. there should only be a couple, plus one per custom texture
		private Dictionary<TextureAtlas.Key, TextureAtlas> atlases = new Dictionary<TextureAtlas.Key, TextureAtlas>();


		//maps texture names (just "BoardTex.png") to single texture files
		//this only happens after assets are loaded, which might take a little extra time
		private Dictionary<string, Texture2D> textureSingles = new Dictionary<string, Texture2D>();
		//used to keep track of the position of sub textures so that UVs can be modified
		private Dictionary<MaterialData.TextureKey, TextureData> textureDataByTextureName;

		/// <summary>
		/// Texture type names as used as keys in MaterialData.TextureKey. DiffuseColor also decides
		/// whether a material counts as having alpha.
		/// </summary>
		public const string DiffuseColor = "DiffuseColor";
		public const string TransparentColor = "TransparentColor";
		public const string EmissiveColor = "EmissiveColor";
		public const string NormalMap = "NormalMap";

		/// <summary>
		/// The shader property each texture type binds to in CreateMaterialInternal.
		/// TransparentColor has no entry here; AddTextureSingle renames it to DiffuseColor so that
		/// it binds to _MainTex.
		/// </summary>
		private static Dictionary<string, string> TEXTURE_NAME_BY_TYPE = new Dictionary<string, string>()
		{
			{ DiffuseColor, "_MainTex" },
			{ EmissiveColor, "_PatternTex" },
			{ NormalMap, "_BumpMap" },
		};

		/// <summary>
		/// Render queues for opaque Standard materials whose main texture has one of these names.
		/// Both tank textures share queue 1. Opaque Standard materials with other textures get
		/// matNumber instead.
		/// </summary>
		private static Dictionary<string, int> FixedDrawOrder = new Dictionary<string, int>()
		{
			{ "floor_theme_1.png", 0 },
			{ "tank_theme_1.png", 1 },
			{ "tank_master_1.png", 1 },
		};

		/// <summary>
		/// The same override for transparent Standard materials. Transparent ones that are not
		/// listed keep the base material's queue.
		/// </summary>
		private static Dictionary<string, int> FixedTransparentDrawOrder = new Dictionary<string, int>()
		{
			{ "tank_master_1.png", 3001 },
		};


		/// <summary>
		/// For each MaterialKey, the material for each variant id ("Standard", "UI", "UIMaskable"),
		/// filled in by CreateMaterialInternal.
		/// </summary>
		private AutoDictionary<MaterialData.MaterialKey, Dictionary<string, Material>> finalMaterials;

		/// <summary>
		/// Atlases built on the non-combining path, one per texture set. Lookups are decided by
		/// TextureKey.Equals, which compares both the texture types and their paths.
		/// </summary>
		private Dictionary<MaterialData.TextureKey, TextureAtlas> textureAtlasByTextureKey =
			new Dictionary<MaterialData.TextureKey, TextureAtlas>();



		/// <summary>
		/// The dynamic-material cache in both directions. Props map to a copy so it can be reused,
		/// and a copy maps back to its props so it can be traced to its base.
		/// </summary>
		private Dictionary<DynamicMaterialProps, Material> dynamicMaterials = new Dictionary<DynamicMaterialProps, Material>();
		private Dictionary<Material, DynamicMaterialProps> dynamicPropsByMaterials = new Dictionary<Material, DynamicMaterialProps>();

		public List<Material> materialList = new List<Material>();
		public List<Material> materialListUI = new List<Material>();
		public List<Material> materialListUIMaskable = new List<Material>();

		/// <summary>
		/// Every atlas made by either path, in creation order.
		/// </summary>
		public List<TextureAtlas> textureAtlases = new List<TextureAtlas>();

		private bool combineTextures;

		/// <summary>
		/// Counter of created materials. It is appended to material names and used as the default
		/// opaque render queue; ClearStore resets it to 0.
		/// </summary>
		private int matNumber = 0;

		/// <summary>
		/// Per model, i is the material's index in model.materialList and is passed to
		/// AssignFinalMaterial with each variant.
		/// </summary>
		public IEnumerator CombineTextures(Dictionary<string, FBXModel> fbxModelById)
		{
			yield return null;
			this.fbxModelById = fbxModelById;
			// Atlas size in pixels; AddToAtlas rejects any texture wider or taller than this.
			atlasSize = 2048;

			textureDataByTextureName = new Dictionary<MaterialData.TextureKey, TextureData>();

			//loop over all FbxModels
			finalMaterials = new AutoDictionary<MaterialData.MaterialKey, Dictionary<string, Material>>();

			foreach (FBXModel model in fbxModelById.Values)
			{
				int i = 0;
				foreach (MaterialData md in model.materialList)
				{
					Log("Processing material number "+i);
					Dictionary<string, Material> materials;
					
					if (combineTextures)
					{
						// On this path, materials without a texture key skip atlasing but still
						// get materials below.
						if (md.textureKey != null)
						{
							// A texture set that was already placed, matched by equal types and
							// paths, reuses its atlas position instead of being packed again.
							TextureData data;
							//first, look to see if this texture combination exists elsewhere
							if (!textureDataByTextureName.ContainsKey(md.textureKey))
							{
								Log("This set of textures does not already exist. Adding " + md.textureKey.textureByType.Values.PrintArray() + " to atlas");
								data = AddToAtlas(md.textureKey.textureByType);
								textureDataByTextureName[md.textureKey] = data;
							}
							else
							{
								Log("Reusing existing set of textures " + md.textureKey.textureByType.Values.PrintArray() +
								           " in atlas.");
								data = textureDataByTextureName[md.textureKey];
							}

							//also needs to remap uvs
							model.UpdateTextureAndUvs(md, data);
						}
					}
					else
					{
						// Without combining, each texture set gets an atlas object that holds its
						// single textures, and that atlas is attached to md.
						AddTextureSingle(md, model);
					}



					// md.materialKey is built on first access and copies md.textureAtlas at that
					// moment. Reading it here, after the atlas step, makes the key include this
					// material's atlas.
					if (!finalMaterials.ContainsKey(md.materialKey))
					{
						//create material if it doesnt exist yet
						Log("First of type, creating " + md.materialKey.ToString());
						// Creates and records all three variants for this key, so later materials
						// with an equal key reuse them.
						CreateMaterials(md);

					}
					//finally, reference the material here

					materials = finalMaterials[md.materialKey];
					foreach (string key in materials.Keys)
					{
						model.AssignFinalMaterial(key, materials[key], md, i);
					}

					i++;
				}

				model.Finish();
			}



			// Atlases are applied once, after every model has added its textures.
			if (combineTextures)
			{
				foreach (TextureAtlas textureAtlas in textureAtlases)
				{
					textureAtlas.Apply();
				}
			}

		}



		/// <summary>
		/// Loads every PNG found below the Models folder of the game data path into textureSingles.
		/// </summary>
		public IEnumerator LoadVanillaTextures()
		{
			yield return LoadAllTexturesIn(Backbone.GAME_DATA_PATH);
		}


		IEnumerator LoadAllTexturesIn(string basePath)
		{
			List<Texture2D> textureList = new List<Texture2D>(448);
			// Errors are only logged, so any textures that did load are still stored.
			yield return ReadAllTexturesIn(basePath, textureList,
				e =>
				{
					Debug.LogException(e);
				});

			StoreTextures(textureList);
		}

		/// <summary>
		/// Keyed by texture name, so a later texture with the same name, for example one from
		/// another subfolder, replaces the earlier one.
		/// </summary>
		public void StoreTextures(List<Texture2D> textureList)
		{
			foreach (Texture2D tex in textureList)
			{
				textureSingles[tex.name] = tex;
			}
		}

		/// <summary>
		/// Collects PNG paths first, then loads them on coroutines and appends the results to
		/// textureList. Errors while listing go to onException, and loading continues with the
		/// paths found so far.
		/// </summary>
		public IEnumerator ReadAllTexturesIn(string basePath, List<Texture2D> textureList, Action<Exception> onException)
		{
			yield return null;
			List<string> fileList = new List<string>(484);
			// We just want to produce a complete list of textures to replace before we dive in. We're blocking
			// the Unity main thread for now while we do some filesystem things.
			List<string> directories = new List<string>() { };

			string modelPath = basePath + "Models/";
			try
			{
				if (Directory.Exists(modelPath))
				{
					directories.Add(modelPath);
					// directories grows while it is being walked, which gives a breadth-first
					// search. With Models/ holding A and B, the list becomes [Models/, A, B], and
					// the subfolders of A and B are appended next. GetFiles reads only each
					// folder's own files.
					for (int i = 0; i < directories.Count; i++)
					{
						directories.AddRange(Directory.GetDirectories(directories[i]));
						fileList.AddRange(Directory.GetFiles(directories[i], "*.png"));
					}
				}
			}
			catch (Exception e)
			{
				onException(new Exception("Error encountered reading texture files. \n" +
										  e.Message));
			}

			CoroutineJobSet<Texture2D> loadTextures = new CoroutineJobSet<Texture2D>();
			foreach (string textureFile in fileList)
			{
				loadTextures.Add(CoroutineJob<Texture2D>.Create(GrabTextureOnCoroutine, onException, textureFile));
			}

			loadTextures.yieldEveryX = 50;
			yield return loadTextures.DoJobsOnSeparateCoroutines();
			yield return loadTextures.WaitUntilFinished();

			// Results are added only after all jobs have finished.
			textureList.AddRange(loadTextures.GetResults());
		}



		private IEnumerator GrabTextureOnCoroutine(Action<Texture2D> OnFinish, Action<Exception> OnException, object input)
		{
			string path = ((string)input).Replace("\\", "/");
			string name = path.TrimBeforeFinalSlash();
			using (UnityWebRequest www = UnityWebRequestTexture.GetTexture("file:///" + path))
			{
				yield return www.SendWebRequest();
				// Waits until the request is done before its result is read.
				while (!www.isDone)
				{
					yield return null;
				}

				// Any failure in this block, including a network error, falls back to reading the
				// file directly. OnException is called, with the path, only if that fallback also
				// fails.
				try
				{
					if (www.isNetworkError)
					{
						throw new Exception("Network error loading {0}".Insert(path));
					}

					Texture2D tex = DownloadHandlerTexture.GetContent(www);
					tex.name = name;
					OnFinish(tex);
				}
				catch (Exception)
				{
					Debug.LogWarning("Failed to load texture {0} using UnityWebRequestTexture. Falling back to File.ReadAllBytes().".Insert(path));
					try
					{
						OnFinish(GrabTexture(path));
					}
					catch (Exception e)
					{
						OnException(new Exception("Error loading {0}".Insert(path), e));
					}
				}
			}
		}

		/// <summary>
		/// Builds or reuses a size-0 atlas object that just holds the material's single textures by
		/// type, then attaches that atlas to the material.
		/// </summary>
		private void AddTextureSingle(MaterialData materialData, FBXModel fbxModel)
		{
			TextureAtlas atlas;
			if (!textureAtlasByTextureKey.TryGetValue(materialData.textureKey, out atlas))
			{
				Log("Needs new texture atlas " + materialData.textureKey.ToString());
				atlas = new TextureAtlas(0);

				foreach (string key in materialData.textureKey.textureByType.Keys)
				{
					string path = materialData.textureKey.textureByType[key].path;
					Texture2D tex;

					// A missing texture is logged and tex stays null, so the atlas holds null for
					// that type.
					if (!textureSingles.TryGetValue(path, out tex))
					{
						Debug.LogError("Texture {0} is missing. Needed for {1}".Insert(path, fbxModel.id));

					}
					string textureKeyString = key;

					// TransparentColor is stored as DiffuseColor so that it binds to _MainTex. If
					// a set has both, one overwrites the other.
					if (textureKeyString == TransparentColor)
					{
						textureKeyString = DiffuseColor;
					}
					atlas.textures[textureKeyString] = tex;
				}

				textureAtlasByTextureKey[materialData.textureKey] = atlas;
				textureAtlases.Add(atlas);
			}
			else
			{
				Log("Reusing texture atlas " + materialData.textureKey.ToString());
			}

			//attach texture data to material data for now
			materialData.textureAtlas = atlas;
		}


		/// <summary>
		/// Places each texture of a set in an atlas chosen by the set's types and records its
		/// position in the returned TextureData. All textures in a set must be the same size and
		/// fit within atlasSize. For example, a 512x512 diffuse with a 256x256 normal map throws on
		/// the second texture.
		/// </summary>
		private TextureData AddToAtlas(Dictionary<string, Texture> textureNames)
		{
			TextureData data = new TextureData();

			int width = 0;
			int height = 0;

			TextureAtlas textureAtlas;
			TextureAtlas.Key textureKey = new TextureAtlas.Key(textureNames.Keys);

			if (!atlases.TryGetValue(textureKey, out textureAtlas))
			{
				textureAtlas = new TextureAtlas(atlasSize);
				atlases[textureKey] = textureAtlas;
				textureAtlases.Add(textureAtlas);
				Log("Atlas doesn't already exist for texture types: " + textureKey.ToString() + ", generating new atlas.");

			}
			else
			{
				Log("Atlas already exists for required textures: " + textureKey.ToString());
			}

			foreach (string type in textureNames.Keys)
			{
				string key = textureNames[type].path;
				Texture2D tex = textureSingles[key];
				//texture must not be bigger than atlas
				if (tex.width > atlasSize || tex.height > atlasSize)
				{
					throw new Exception("Error: texture \"" + key + "\" is larger than maximum atlas size: " + atlasSize);
				}

				//texture must be same dimensions as all other textures in atlas
				if (width == 0)
				{
					width = tex.width;
					height = tex.height;
				}

				
				if (width != tex.width || height != tex.height)
				{
					throw new Exception("Error: texture \"" + key + "\" is not the same size as another texture in this set. Textures used in the same material MUST be the same size so that UVs can be shared.");
				}

				// When the atlas cannot fit the texture, it is applied and replaced by a fresh
				// one, which becomes the atlas for these types from then on. data ends up
				// referring to the last atlas used.
				if (textureAtlas.IsFull(tex))
				{
					//if this atlas is full, make a clone of this atlas without the offending texture
					Log("Creating new atlas for: " + textureAtlas.ToString());
					if (textureAtlas != null)
					{
						textureAtlas.Apply();

					}

					textureAtlas = new TextureAtlas(atlasSize);
					textureAtlases.Add(textureAtlas);
					atlases[textureKey] = textureAtlas;
				}

				textureAtlas.AddSubTexture(tex, type, data);
			}

			textureAtlas.MovePrintHeader();


			data.textureAtlas = textureAtlas;
			return data;
		}

		/// <summary>
		/// The 2x2 texture is a placeholder that LoadImage resizes to the decoded PNG. Read errors
		/// are rethrown with the path.
		/// </summary>
		private Texture2D GrabTexture(string path)
		{
			byte[] imageBytes;
			try
			{
				imageBytes = File.ReadAllBytes(path);
			}
			catch (Exception e)
			{
				throw new Exception("Could not read texture at: " + path + "\n" + e.ToString());
			}
			Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, true);
			tex.LoadImage(imageBytes);
			tex.name = path.TrimBeforeFinalSlash();
			return tex;
		}

		/// <summary>
		/// Picks a base material family from unshaded and diffuseHasAlpha and makes a Standard, UI
		/// and UIMaskable variant of it. Only Standard gets its render queue set, so for the UI
		/// variants isTransparent has no effect and only isAlphaTest matters.
		/// </summary>
		private void CreateMaterials(MaterialData md)
		{
			if (md.unshaded)
			{
				if (md.diffuseHasAlpha)
				{
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["UnshadedSpecularTransparent"], true, true, true, "Standard");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["UnshadedSpecularTransparentUI"], false, true, true, "UI");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["UnshadedSpecularTransparentUIMaskable"], false, true, true, "UIMaskable");
				}
				else
				{
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["UnshadedSpecular"], true, false, false, "Standard");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["UnshadedSpecularUI"], false, true, false, "UI");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["UnshadedSpecularUIMaskable"], false, true, false, "UIMaskable");
				}
			}
			else
			{
				if (md.diffuseHasAlpha)
				{
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["Transparent"], true, true, true, "Standard");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["Transparent"], false, true, true, "UI");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["TransparentMaskable"], false, true, true, "UIMaskable");
				}
				else
				{
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["Opaque"], true, false, false, "Standard");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["Opaque"], false, true, false, "UI");
					CreateMaterialInternal(md, Backbone.instance.resourceManager.materialByName["OpaqueMaskable"], false, true, false, "UIMaskable");
				}
			}
		}

		/// <summary>
		/// Copies baseMaterial, binds the atlas textures, sets the render queue and alpha cutoff,
		/// and files the copy under md.materialKey for every id. matNumber rises once per call, so
		/// one key's three variants get consecutive numbers. The first key gives -0, -1 and -2, and
		/// its opaque Standard variant with an unlisted texture gets queue 0.
		/// </summary>
		private void CreateMaterialInternal(MaterialData md, Material baseMaterial, bool fixRenderQueue, bool isTransparent, bool isAlphaTest, params string[] ids)
		{
			//will be put in provided list
			Material newMaterial = new Material(baseMaterial);
			newMaterial.name += ("-" + matNumber);
			if (md.textureAtlas != null)
			{
				foreach (string textureType in md.textureAtlas.textures.Keys)
				{
					newMaterial.SetTexture(TEXTURE_NAME_BY_TYPE[textureType], md.textureAtlas.textures[textureType]);
				}
			}


			// Fixed draw orders and cutoffs are looked up by main texture name, so they apply only
			// when a main texture is bound.
			if (newMaterial.mainTexture != null)
			{
				//if you really need to you can hardcode names of weird materials so that they always have a specific order
				//e.g. floors

				string key = newMaterial.mainTexture.name;
				int num;
				// Opaque materials get their fixed order if listed, otherwise matNumber, which is
				// creation order. Transparent materials get their fixed order if listed, otherwise
				// the base material's queue is kept.
				if (fixRenderQueue)
				{
					//set draw order
					if (!isTransparent && FixedDrawOrder.TryGetValue(key, out num))
					{
						newMaterial.renderQueue = num;
					}
					else if (isTransparent && FixedTransparentDrawOrder.TryGetValue(key, out num))
					{
						newMaterial.renderQueue = num;
					}
					else if (!isTransparent)
					{
						newMaterial.renderQueue = matNumber;

					}
				}

				float alphaCutoff;
				// A per-texture cutoff from Parameters applies only to alpha-tested variants;
				// other variants keep the base value.
				if (isAlphaTest && Parameters.values.alphaCutoffByTexture.TryGetValue(key, out alphaCutoff))
				{
					newMaterial.SetFloat("_AlphaCutoff", alphaCutoff);
				}
			}
			else if (fixRenderQueue && !isTransparent)
			{
				//if there is no texture, it's surely opaque
				newMaterial.renderQueue = matNumber;
			}


			matNumber++;


			// Each id also adds the material to that variant's list.
			foreach (string id in ids)
			{
				//all ids should have equal key, so reference it to see which material should be added to
				finalMaterials[md.materialKey][id] = newMaterial;
				if (id == "Standard")
				{
					materialList.Add(newMaterial);
				}
				else if (id == "UI")
				{
					materialListUI.Add(newMaterial);
				}
				else if (id == "UIMaskable")
				{
					materialListUIMaskable.Add(newMaterial);
				}
			}
		}

		/// <summary>
		/// Follows props back to the base material. GetDynamicMaterial always stores a base
		/// material in its props, so one step suffices for its copies.
		/// </summary>
		private Material GetBaseMaterialOfDynamicMaterial(Material currentMaterial)
		{
			DynamicMaterialProps props;
			if (dynamicPropsByMaterials.TryGetValue(currentMaterial, out props))
			{
				return GetBaseMaterialOfDynamicMaterial(props.material);
			}
			else
			{
				return currentMaterial;
			}
		}

		/// <summary>
		/// A material with no recorded props gets neutral props: no shift, no textures, desaturated
		/// 0.
		/// </summary>
		internal DynamicMaterialProps GetDynamicPropsOfMaterial(Material currentMaterial)
		{
			DynamicMaterialProps props;
			if (dynamicPropsByMaterials.TryGetValue(currentMaterial, out props))
			{
				return props;
			}
			else
			{
				return new DynamicMaterialProps(currentMaterial, 0, null, null);
			}
		}

		/// <summary>
		/// Always starts from the base, so changes replace one another rather than stack. Asking
		/// for hueShift 0.2 on a copy shifted by 0.5 gives the base shifted by 0.2. Equal props
		/// share one cached copy.
		/// </summary>
		internal Material GetDynamicMaterial(Material material, float hueShift, string mainTex, string patternTex, float desaturated)
		{
			material = GetBaseMaterialOfDynamicMaterial(material);


			// Main textures whose name contains "_fixed" ignore texture swaps; hue shift and
			// desaturation still apply.
			if (material.mainTexture.name.Contains("_fixed"))
			{
				mainTex = null;
				patternTex = null;
			}

			//if there are no changes
			if (hueShift == 0 && mainTex == null && patternTex == null && desaturated == 0)
			{
				// With nothing to change, the base itself is returned and nothing is cached.
				return material;
			}


			DynamicMaterialProps props = new DynamicMaterialProps(material, hueShift, mainTex, patternTex, desaturated);

			Material foundMaterial;
			if (!dynamicMaterials.TryGetValue(props, out foundMaterial))
			{
				//then create a new material copy
				foundMaterial = new Material(props.material);
				// At this point the copy still has the base's name, so this check matches copies
				// of the water material.
				if (foundMaterial.name == "WaterTransparentWobble")
				{
					Debug.Log("Creating second water material.");
					foundMaterial.renderQueue = 5000;
				}
				foundMaterial.name += "-h:{0},m:{1},p:{2},d:{3},id:{4}".Insert(props.hueShift, props.mainTex, props.patternTex, props.desaturated, Mathf.Abs(foundMaterial.GetInstanceID()));

				// Zero values leave the base's shader values untouched.
				if (props.hueShift != 0)
				{
					foundMaterial.SetFloat("_HueShift", props.hueShift);
				}

				// A missing main texture throws, and nothing is cached for these props. A missing
				// pattern texture only warns, and the copy is cached without it.
				if (props.mainTex != null)
				{
					try
					{
						foundMaterial.SetTexture("_MainTex", textureSingles[props.mainTex]);
					}
					catch (KeyNotFoundException)
					{
						throw new Exception("Exception: Could not find texture with name {0} to be used as a main texture.".Insert(props.mainTex));
					}

				}
				if (props.patternTex != null)
				{
					try
					{
						foundMaterial.SetTexture("_PatternTex", textureSingles[props.patternTex]);
					}
					catch (KeyNotFoundException)
					{
						Debug.LogWarning("Warning: Could not find texture with name {0} to be used as a pattern texture.".Insert(props.patternTex));
					}

				}

				if (props.desaturated != 0)
				{
					foundMaterial.SetFloat("_Desaturation", props.desaturated);
				}

				//store material in map
				dynamicMaterials[props] = foundMaterial;
				// The reverse mapping lets GetBaseMaterialOfDynamicMaterial and
				// GetDynamicPropsOfMaterial recognise this copy later.
				dynamicPropsByMaterials[foundMaterial] = props;
			}


			return foundMaterial;
		}

		/// <summary>
		/// Destroys only the cached copies, not their base materials, and empties both maps so that
		/// later requests rebuild them.
		/// </summary>
		internal void ClearDynamicMaterials()
		{
			foreach (Material mat in dynamicMaterials.Values)
			{
				UnityEngine.Object.Destroy(mat);
			}
			dynamicMaterials.Clear();
			dynamicPropsByMaterials.Clear();
		}

		/// <summary>
		/// Destroys the final materials and loaded textures and resets the counters. Textures must
		/// be loaded again before the next CombineTextures, which also sets atlasSize again.
		/// </summary>
		public void ClearStore()
		{
			fbxModelById.Clear();
			atlasSize = 0;
			atlases.Clear();
			textureDataByTextureName.Clear();
			foreach (Dictionary<string, Material> dict in finalMaterials.Values)
			{
				foreach (Material material in dict.Values)
				{
					UnityEngine.Object.Destroy(material);
				}
			}
			finalMaterials.Clear();

			textureAtlasByTextureKey.Clear();
			materialList.Clear();
			materialListUI.Clear();
			materialListUIMaskable.Clear();
			textureAtlases.Clear();


			foreach (Texture2D texture in textureSingles.Values)
			{
				UnityEngine.Object.Destroy(texture);
			}

			textureSingles.Clear();
			ClearDynamicMaterials();
			matNumber = 0;
		}
	}
}
