/// <summary>
/// Reads a public static field of this class by name, cast to T.
/// </summary>
public class ConfigIni
{
	public static T GetGenericSetting<T>(string id)
	{
		// An unknown name throws NullReferenceException, and a mismatched T throws
		// InvalidCastException.
		return (T)typeof(ConfigIni).GetField(id, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).GetValue(null);
	}
}
