/*
 * Loads models from text-format FBX files under a data folder's Models tree. It combines them with
 * cached .tc3d models and keys the results by id for the mesh store. ReadFBXFilesIn gathers files
 * breadth-first and lets FBXCache load cached models first. It then parses every listed .fbx file
 * on thread-pool jobs through ImportFBX, caches each parsed model and bakes its transforms.
 * StoreModels fills the id dictionary that TransferDataToMeshStore passes to texture atlasing, and
 * ClearStore empties it. Logging is gated by the static DEBUG and DebugModel fields, which every
 * instance shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ZalsaRix.Fbx
{
	/// <summary>
	/// Outcome of one load job; in the shown code model is set only when result is success.
	/// </summary>
	public class FBXModelLoadData
	{
		public enum Result
		{
			success,
			tc3dold,
			error
		}

		public FBXModel model;

		public Result result;

		public string fbxPath;

		public string modelPath;
	}

	public class FBXImporter
	{
		public static bool DEBUG = false;

		public static string DebugModel = null;

		/// <summary>
		/// The lazy match stops at the first closing brace that is followed by newlines and then
		/// the "; Object connections" marker.
		/// </summary>
		private const string OBJECT_ARRAY_REGEX = "Objects:\\s*{([\\s\\S]*?)}\\n*; Object connections";

		/// <summary>
		/// The lazy match ends at the first closing brace after the Connections header.
		/// </summary>
		private const string CONNECTIONS_REGEX = "Connections:\\s*{([\\s\\S]*?)}";

		public float normalTolerance;

		public static char[] SLASHES = new char[2] { '/', '\\' };

		/// <summary>
		/// Filled by StoreModels; a later model with the same id replaces the earlier one.
		/// </summary>
		private Dictionary<string, FBXModel> FBXModelById;

		private FBXCache fbxCache;

		public static void Log(string s, string modelName = null)
		{
			// Logs everything when DEBUG is on; otherwise it logs only messages tagged with the
			// model named by a non-null DebugModel.
			if (DEBUG || (DebugModel != null && modelName == DebugModel))
			{
				Debug.Log(s);
			}
		}

		public FBXImporter(float normalTolerance)
		{
			this.normalTolerance = normalTolerance;
			FBXModelById = new Dictionary<string, FBXModel>();
			fbxCache = new FBXCache();
		}

		public IEnumerator LoadVanillaFBX(bool debug = false, string debugModel = null)
		{
			ThreadProfiler.StartProfile("Loading fbx files");
			Debug.Log("Loading FBX files...");
			// These are static, so they also change logging for every other importer instance.
			DEBUG = debug;
			DebugModel = debugModel;
			yield return LoadFBXFilesIn(Backbone.GAME_DATA_PATH);
			ThreadProfiler.StopProfile("Loading fbx files");
		}

		private IEnumerator LoadFBXFilesIn(string basePath)
		{
			List<FBXModel> loadedModels = new List<FBXModel>(402);
			yield return ReadFBXFilesIn(basePath, loadedModels, null, delegate(Exception e)
			{
				Debug.LogException(e);
			});
			StoreModels(loadedModels);
		}

		public IEnumerator ReadFBXFilesIn(string basePath, List<FBXModel> loadedModels, ModInfo modInfo, Action<Exception> onException)
		{
			List<string> fbxFiles = new List<string>();
			List<string> tc3DFiles = new List<string>();
			List<string> directories = new List<string>();
			// basePath is concatenated directly, so it must end with a slash.
			string path = basePath + "Models/";
			string cachePath = basePath + "Models/tc3d";
			try
			{
				if (Directory.Exists(path))
				{
					directories.Add(path);
					// The list grows while it is being iterated, so every subfolder is visited
					// breadth-first without recursion.
					for (int i = 0; i < directories.Count; i++)
					{
						directories.AddRange(Directory.GetDirectories(directories[i]));
						fbxFiles.AddRange(Directory.GetFiles(directories[i], "*.fbx"));
						tc3DFiles.AddRange(Directory.GetFiles(directories[i], "*.tc3d"));
					}
				}
			}
			catch (Exception ex)
			{
				// The error is reported but not rethrown; any files gathered before the failure
				// still go on to loading.
				onException(new Exception("Error encountered reading model files. \n" + ex.Message));
			}
			Dictionary<string, string> overwriteMapping = new Dictionary<string, string>();
			// The cache loader receives overwriteMapping and may fill it; entries are read below
			// by model id to pick a cache location.
			yield return fbxCache.LoadCachedModelFiles(tc3DFiles, fbxFiles, loadedModels, overwriteMapping, onException, modInfo);
			JobSet<FBXModelLoadData> loadJobSet = new JobSet<FBXModelLoadData>();
			for (int j = 0; j < fbxFiles.Count; j++)
			{
				// Copied to a local so that each job's delegate captures its own file path.
				string file = fbxFiles[j];
				loadJobSet.Add(Job<FBXModelLoadData>.Create(delegate
				{
					try
					{
						FBXModel model = ImportFBX(file);
						SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + model.id);
						return new FBXModelLoadData
						{
							model = model,
							result = FBXModelLoadData.Result.success
						};
					}
					catch (Exception ex)
					{
						// An error result carries no model and is skipped when the results are
						// collected.
						Exception loadException = new Exception("Error loading: {0}".Insert(new object[1] { file }) + "\n" + ex.Message, ex);
						onException(loadException);
						Debug.LogException(loadException);
						return new FBXModelLoadData
						{
							result = FBXModelLoadData.Result.error
						};
					}
				}));
			}
			loadJobSet.DoJobsOnThreadPool();
			yield return loadJobSet.WaitUntilFinished();
			foreach (FBXModelLoadData result in loadJobSet.GetResults())
			{
				if (result.result != FBXModelLoadData.Result.success)
				{
					continue;
				}
				// A mapped id is cached to its mapped location; any other model goes to the
				// default tc3d folder.
				if (overwriteMapping.TryGetValue(result.model.id, out var value))
				{
					fbxCache.CacheModel(result.model, value);
				}
				else
				{
					fbxCache.CacheModel(result.model, cachePath);
				}
				// Caching runs before baking, so the cache receives the model before rotation and
				// translation are baked into its vertices.
				result.model.BakeRotationAndTranslationIntoVerts();
				result.model.IgnoreGeometryWithoutMaterials(modInfo);
				loadedModels.Add(result.model);
			}
		}

		public void StoreModels(List<FBXModel> list)
		{
			foreach (FBXModel item in list)
			{
				FBXModelById[item.id] = item;
			}
		}

		public FBXModel ImportFBX(string path)
		{
			Log("Loading FBX at: " + path);
			string modelName = ExtensionMethods.TrimEnd(path.TrimBeforeFinalSlash(), 4);
			// Removes modelName plus four characters from the end; for example, "M/tree.fbx" with
			// modelName "tree" gives "M/".
			string folderPath = path.Substring(0, path.Length - modelName.Length - 4);
			Log("modelName = " + modelName);
			Log("folderPath = " + folderPath);
			string fileText;
			long lastWriteTime;
			try
			{
				fileText = File.ReadAllText(path);
				lastWriteTime = new FileInfo(path).LastWriteTime.ToFileTime();
			}
			catch (Exception ex)
			{
				throw new Exception("Could not read file at: " + path + "\n" + ex);
			}
			bool debug = true;
			string objectArrayString = GetObjectArrayString(fileText, modelName);
			string connectionsString = GetConnectionsString(fileText, modelName);
			FBXModel model = new FBXModel(modelName, lastWriteTime);
			model.LoadObjects(objectArrayString, folderPath, debug);
			model.LoadConnections(connectionsString, debug);
			// Optional JSON sidecar mapping strings to ints; when it is absent, CacheAnimations
			// receives null.
			string dataPath = path.Substring(0, path.Length - 4) + ".data";
			Dictionary<string, int> animationData = null;
			if (File.Exists(dataPath))
			{
				animationData = JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(dataPath));
			}
			model.CacheAnimations(animationData);
			return model;
		}

		public IEnumerator TransferDataToMeshStore(bool debug = false)
		{
			DEBUG = debug;
			Log("Creating texture atlas...");
			yield return SingletonPrefab<Backbone>.instance.meshStore.CombineTextures(FBXModelById);
			Log("Number of materials after generating atlases = " + SingletonPrefab<Backbone>.instance.meshStore.materialList.Count);
		}

		private string GetObjectArrayString(string dataString, string modelName)
		{
			Match match = Regex.Match(dataString, OBJECT_ARRAY_REGEX);
			if (match.Success)
			{
				// Group 0 is the whole match, header included, not the inner captured group.
				return match.Groups[0].Value;
			}
			throw new Exception("Could not find Object array in FBX file: " + modelName);
		}

		private string GetConnectionsString(string dataString, string modelName)
		{
			Match match = Regex.Match(dataString, CONNECTIONS_REGEX);
			if (match.Success)
			{
				return match.Groups[0].Value;
			}
			throw new Exception("Could not find Connections in FBX file: " + modelName);
		}

		internal static void WipeCache()
		{
			Debug.Log("Wiping cache");
			string cachePath = Geometry.GetCachePath(string.Empty);
			if (Directory.Exists(cachePath))
			{
				// Removes the whole cache folder and its contents.
				Directory.Delete(cachePath, recursive: true);
			}
		}

		internal void ClearStore()
		{
			FBXModelById.Clear();
		}
	}
}
