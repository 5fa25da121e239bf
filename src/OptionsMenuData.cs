/// <summary>
/// Pairs a label string with an image string for one options menu entry.
/// </summary>
public class OptionsMenuData
{
  public string label;
  public string image;
}
