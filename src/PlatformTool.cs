/// <summary>
/// Builds platforms: a left click on free floor buys a platform there, a left click on a platform
/// of the same kind raises it by one extension (at a platform's price again). The spec is the
/// store's platform spec (for StairsTool, its stairs spec). Right click leaves the tool.
/// </summary>
public class PlatformTool : MouseTool {
    public static readonly PlatformTool instance = new PlatformTool(false);

    /// <summary>World height of one extension: one platform step, two height levels.</summary>
    public const float PlatformExtensionHeight = 2 * Model.HeightPerLevel;

    /// <summary>How many extensions a platform can be raised by.</summary>
    public const int MaxExtensions = 3;

    private readonly bool stairs;
    private ObjectSpec spec;

    public int angle;

    protected PlatformTool(bool stairs) {
        this.stairs = stairs;
    }

    /// <summary>The spec this tool builds: the first platform spec of its kind in the store.</summary>
    public ObjectSpec GetSpec() {
        if (spec == null) {
            Backbone b = backbone;
            if (b == null || b.store == null) {
                return null;
            }
            foreach (ObjectSpec s in b.store.allObjectSpecs.Values) {
                if (s.platform != null && s.platform.isStairs == stairs && s.id != "platform_extension") {
                    spec = s;
                    break;
                }
            }
        }
        return spec;
    }

    protected override void Reset() {
        base.Reset();
        spec = null;
        angle = 0;
    }

    public override void Rotate(int degrees) {
        angle = PlaceTool.NextAngle(GetSpec(), angle, degrees);
        RefreshHover();
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        SetHighlighted(IsExtendable(objectUnderMouse) ? objectUnderMouse : null);
        ObjectSpec s = GetSpec();
        if (s == null || !CanShowPreview()) {
            return;
        }
        ObjectData host;
        bool valid = PlaceTool.CanPlace(ModelThread.model, s, c, angle, null, out host) == null;
        ShowGhost(s, c, angle, valid);
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        ObjectSpec s = GetSpec();
        if (s == null) {
            return;
        }
        ObjectData existing = objectUnderMouse;
        int a = angle;
        ModelThread.Do(() => {
            Model model = ModelThread.model;
            if (IsExtendable(existing)) {
                Extend(model, s, existing);
            }
            else {
                PlaceTool.instance.PlaceModelThread(model, s, c, a);
            }
        });
    }

    private bool IsExtendable(ObjectData o) {
        return o != null && o.isAlive && o.inGameWorld && o.platform != null && o.platform.IsStairs() == stairs;
    }

    /// <summary>Model thread: raises the platform by one extension, if it can go higher.</summary>
    private void Extend(Model model, ObjectSpec s, ObjectData platform) {
        if (platform.platform.nExtensions >= MaxExtensions) {
            NotifyKey("platformTooHigh");
            return;
        }
        int cost = model.costData.GetCost(s, null);
        if (cost > 0 && !model.playerData.resources.HasMoney(cost)) {
            NotifyKey("notEnoughMoney");
            return;
        }
        // Out of the world and back, so that its visual is made again with the new extension
        // and the heights are written again.
        platform.RemoveFromGameWorld();
        platform.platform.SetExtensions(platform.platform.nExtensions + 1);
        platform.AddToGameWorld(true, null);
        model.playerData.resources.ChangeMoneyAt(-cost, platform.Get<UnityEngine.Vector3>(Events.GetPosition), model.costData.GetMoneyType(s));
    }
}
