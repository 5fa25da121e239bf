/*
 * Tracks the player's money, point totals, prestige and rank, and pays out point awards gradually
 * over ticks. Init hooks the day cycle: before each day summary a daily grant is credited, and
 * each new day opens a fresh money-history bucket, keeping at most seven. ChangePointsAt queues a
 * PointChain. Each Update pays due chains into points, moves prestige one step toward the prestige
 * list's target, checks for a rank-up, and re-sums reported income estimates when any changed. UI
 * work is posted through RenderThread.Do rather than done inline, and Init must run before Update
 * because it sets model and rank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceData
{
    [Newtonsoft.Json.JsonIgnore]
    public const int UnlimitedMoney = 1000000;
    /// <summary>
    /// NewDay drops the oldest daily bucket once the list grows past this count and advances
    /// firstDayOfHistory.
    /// </summary>
    private const int MoneyHistoryLimit = 7;
    public static Dictionary<PointType, String> nameByPointType = new Dictionary<PointType, string>() {
        {PointType.Ecology, "ecology"},
        {PointType.Science, "science"},
        {PointType.Prestige, "prestige"},
        {PointType.NegPrestige, "negPrestige"},
    };

    Model model;

    /// <summary>
    /// Ecology and Science build up here from chains and direct grants. The Prestige entry is
    /// changed only by DoPrestigeCalc, which steps it toward a target, and AddPointAt never adds
    /// prestige types.
    /// </summary>
    public AutoPrimitiveDictionary<PointType,int> points = new AutoPrimitiveDictionary<PointType,int>();
    /// <summary>
    /// Pending gradual awards. Update removes a chain once its remaining points reach zero or
    /// below.
    /// </summary>
    public HashSet<PointChain> pointChains = new HashSet<PointChain>();
    public int money;
    /// <summary>
    /// Index into gameParameters.ranks. The cached rank field must be refreshed whenever this
    /// changes, as Init and RankUp do.
    /// </summary>
    public int rankNumber;
    /// <summary>
    /// Added straight into the prestige rating by GetCurrentPrestigeRating; unlike the Prestige
    /// point it is not eased toward a target.
    /// </summary>
    public int basePrestige;
    private const int MaxMoney = 999999;

    /// <summary>
    /// One dictionary per day, with the last entry being the current day. OnCreate guarantees at
    /// least one entry so CurrentMoneyHistory can index the end.
    /// </summary>
    public List<AutoPrimitiveDictionary<MoneyType, int> > moneyHistoryByType = new List<AutoPrimitiveDictionary<MoneyType, int>>();
    /// <summary>
    /// Running total of non-prestige points paid out by chains, cleared per type by
    /// ResetPointHistory.
    /// </summary>
    public AutoPrimitiveDictionary<PointType,int> pointHistoryByType = new AutoPrimitiveDictionary<PointType,int>();
    /// <summary>
    /// Day number of moneyHistoryByType[0]. It starts at 1 and rises by one each time NewDay trims
    /// the oldest bucket.
    /// </summary>
    public int firstDayOfHistory;

    /// <summary>
    /// While positive, DoPrestigeCalc may raise prestige but not lower it. It counts down by one
    /// per Update.
    /// </summary>
    public int prestigeCannotDropForTicks;

    private Rank rank;
    /// <summary>
    /// Ticks left before the next one-point prestige step. It counts down only while prestige
    /// differs from its target.
    /// </summary>
    private int prestigeMoveTimer;
    Dictionary<ObjectData, PointValueSet> incomeEstimates = new Dictionary<ObjectData, PointValueSet>();
    PointValueSet lastIncomeTotal = new PointValueSet();
    /// <summary>
    /// Dirty flag set by UpdateEstimatedPointIncome, so many reports within one tick cause a single
    /// re-sum in Update.
    /// </summary>
    bool updateAllIncomeTotals;
    
    /// <summary>
    /// Set by any money change or new day and cleared when GetMoneyHistory is read, so readers can
    /// tell whether the history needs redrawing.
    /// </summary>
    bool moneyHistoryChanged = true;

    bool setRankUpAchievementAlready;

    /// <summary>
    /// Seeds the first bucket only when the list is empty, so existing history is kept;
    /// firstDayOfHistory is reset to 1 either way.
    /// </summary>
    public void OnCreate(Model model) {
        if (moneyHistoryByType.Count == 0) {
            moneyHistoryByType.Add(new AutoPrimitiveDictionary<MoneyType, int>());
        }
        firstDayOfHistory = 1;
    }

    /// <summary>
    /// Each call adds another subscription to the day events and to UI assignment. rank is looked
    /// up from the stored rankNumber.
    /// </summary>
    public void Init(Model model) {
        this.model = model;
        model.dateAndTimeData.OnNewDay += NewDay;
        model.OnAssignToGameUI += OnAssignToGameUI;
        rank = GetRankByIndex(rankNumber);

        // We want to grant money before things collect/mistakes generate, and before the user sees the screen.
        model.dateAndTimeData.OnPreDaySummary += DailyGrant;
    }

    /// <summary>
    /// Only positive grants are credited. They are floated at the entrance object's position and
    /// recorded under DailyGrant.
    /// </summary>
    private void DailyGrant() {
        if (model.gameParameters.dailyGrant > 0) {
            ChangeMoneyAt(model.gameParameters.dailyGrant, model.GetObjectByTag("entrance").Get<Vector3>(Events.GetPosition), MoneyType.DailyGrant);
        }   
    }

    /// <summary>
    /// Income totals are summed at once so the ecology and science bars have values. The prestige
    /// bar is set only when the rating is nonzero, and at max rank it is given 0 as the next
    /// threshold.
    /// </summary>
    void OnAssignToGameUI() {
        UpdateAllIncomeTotals();
        // Need this to go in game ui so it can be set after the prestige tooltips have been set up.
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[PointType.Ecology].Init();
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[PointType.Science].Init();
            if (GetCurrentPrestigeRating() != 0) {
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.prestigeBar.SetIncome(
                    GetCurrentPrestigeRating(),
                    IsAtMaxRank() ? 0 : rank.nextRankAt,
                    rankNumber
                );
            }
        });
    }
    
    /// <summary>
    /// Walks ranks in order to the first one whose threshold is above the rating, then interpolates
    /// from the previous threshold. For example, with a previous threshold of 100, a next of 200,
    /// rankNumber 3 and a rating of 150: (150-100)/(200-100)+3-1 = 2.5. lastPrestige is a float, so
    /// the division is not truncated.
    /// </summary>
    internal float GetFractionalRankNumber() {
        float lastPrestige = 0;
        foreach (Rank rank in model.gameParameters.ranks) {
            int currentPrestigeRating = GetCurrentPrestigeRating();
            if (currentPrestigeRating < rank.nextRankAt) {
                return (currentPrestigeRating - lastPrestige) / (rank.nextRankAt - lastPrestige) + rank.rankNumber - 1;
            }
            lastPrestige = rank.nextRankAt;
        }
        // This is when we are at max rank.
        return model.gameParameters.ranks[model.gameParameters.ranks.Count - 1].rankNumber;
    }

    /// <summary>
    /// With seven buckets present, adding the eighth removes the oldest and increments
    /// firstDayOfHistory, keeping the list at seven.
    /// </summary>
    void NewDay() {
        moneyHistoryByType.Add(new AutoPrimitiveDictionary<MoneyType, int>());
        if (moneyHistoryByType.Count > MoneyHistoryLimit) {
            moneyHistoryByType.RemoveAt(0);
            firstDayOfHistory++;
        }
        moneyHistoryChanged = true;
    }

    /// <summary>
    /// These are portable basePrestige points.
    /// </summary>
    internal void AddBasePrestige(int value) {
        // The rating changes immediately rather than stepping, so the bar is refreshed and a
        // rank-up is checked right away.
        basePrestige += value;
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.prestigeBar.SetIncome(
                GetCurrentPrestigeRating(),
                IsAtMaxRank() ? 0 : rank.nextRankAt,
                rankNumber
            );
            SingletonPrefab<Backbone>.instance.gameUI.floatTextManager.FloatTextAtMouse(Utility.GetPrestigeString(value), 0f, true, 0.33f);
        });

        CheckForRankUp();
    }

    public void Update() {
        int tickNumber = model.tickNumber;
        // Finished chains are gathered first and removed after the loop, because removing from a
        // HashSet while enumerating it throws.
        HashSet<PointChain> removedPointChains = new HashSet<PointChain>();
        foreach (PointChain pointChain in pointChains) {
            if (pointChain.Update(tickNumber)) {
                // One bubble of pointsPerBubble goes to whichever type has the most left.
                // GetHighestPointType also deducts the bubble from that type.
                AddPointAt(pointChain.GetHighestPointType(pointChain.pointsPerBubble), pointChain.where, pointChain.pointsPerBubble);
                if (pointChain.remainingPoints <= 0) {
                    removedPointChains.Add(pointChain);
                }
            }
        }
        foreach (PointChain removedPointChain in removedPointChains) {
            pointChains.Remove(removedPointChain);
        }

        // Prestige stepping runs after chain payouts on every tick, and income totals are rebuilt
        // last, only if flagged.
        DoPrestigeCalc();

        if (updateAllIncomeTotals) {
            updateAllIncomeTotals = false;
            UpdateAllIncomeTotals();
        }
    }

    internal int GetPoints(PointType pointType) {
        return points[pointType];
    }

    internal bool HasMoney(int v)
    {
        return money >= v || money == UnlimitedMoney;
    }

    /// <summary>
    /// The chain deducts from the set it holds as bubbles pay out, so it is handed
    /// pointSums.Clone(). With delay 0 the first bubble is due on the current tick, and duration 0
    /// falls back to the chain's 12-tick default.
    /// </summary>
    public void ChangePointsAt(PointValueSet pointSums, Vector3 where, int delayTicks = 0, int durationTicks = 0)
    {
        int tickNumber = model.tickNumber;
        pointChains.Add(new PointChain(pointSums.Clone(), where, tickNumber + delayTicks, durationTicks));
    }
    
    /// <summary>
    /// For prestige types only the visual bubble is shown; the score is left to DoPrestigeCalc.
    /// Other types raise points, notify unlocks and add to pointHistoryByType.
    /// </summary>
    public void AddPointAt(PointType type, Vector3 where, int pointsPerBubble)
    {
        if (type != PointType.Prestige && type != PointType.NegPrestige)
        {
            points[type] += pointsPerBubble;
            model.playerData.unlockableManager.PointEarned(type);
            pointHistoryByType[type] += pointsPerBubble;
        }
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameScene.pointMeshByType[type].AddPoint(where);
        });
    }

    internal void ChangeMoneyAt(int v, Vector3 where, MoneyType moneyType) {
        // We don't want to unlimited money when the prizes are loaded. 
        // But we don't set it to zero, so we can detect money changes even if its painted unlimited money.
        if (v == 0) {
            return;
        }
        if (money != UnlimitedMoney) {
            // Only the top is capped. For example, 999000 + 5000 gives 999999, while a negative v
            // lowers money with no floor here.
            money = Mathf.Min(MaxMoney, money + v);
        }
        // The UI shows the new balance and floats the signed amount at the world position.
        // Spending also plays the purchase sound.
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.UpdateMoney(money);
            SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.FloatText(Utility.GetMoneyString(v), where, 0f, v >= 0, 0.5f);
            if (v < 0) {
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("buy_anything"));
            }
        });
        // History records v even while money sits at the sentinel.
        ChangeMoneyHistory(moneyType, v);
    }

    /// <summary>
    /// Same as ChangeMoneyAt, but the text floats at the mouse after delay, no sound plays, and a
    /// zero v is not skipped.
    /// </summary>
    internal void ChangeMoneyAtMouse(int v, MoneyType moneyType, float delay = 0) {
        // We don't want to unlimited money when the prizes are loaded. 
        // But we don't set it to zero, so we can detect money changes even if its painted unlimited money.
        if (money != UnlimitedMoney) {
            money = Mathf.Min(MaxMoney, money + v);
        }
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.UpdateMoney(money);
            SingletonPrefab<Backbone>.instance.gameUI.floatTextManager.FloatTextAtMouse(Utility.GetMoneyString(v), delay, v >= 0, 0.5f);
        });
        ChangeMoneyHistory(moneyType, v);
    }

    /// <summary>
    /// Applied at once with no chain, and pointHistoryByType is not updated. Prestige throws, while
    /// NegPrestige is accepted. Unlock notification happens only for gains.
    /// </summary>
    internal void ChangePointsAtMouse(PointType type, int v, float delay = 0) {
        if (type == PointType.Prestige) {
            throw new System.Exception("Giving prestige points directly is not currently supported.");
        }
        points[type] += v;
        if (v > 0) {
            model.playerData.unlockableManager.PointEarned(type);
        }
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.floatTextManager.FloatTextAtMouse(Utility.TextSprite(type.ToString().ToLowerInvariant()) + v, delay, v >= 0, 0.5f);
        });
    }

    internal void RemovePointGenerator(ObjectData o) {
        incomeEstimates.Remove(o);
    }

    /// <summary>
    /// Replacing an object's estimate only marks totals dirty; the sum is rebuilt on the next
    /// Update.
    /// </summary>
    internal void UpdateEstimatedPointIncome(ObjectData o, PointValueSet pointValueSet) {
        incomeEstimates[o] = pointValueSet;
        updateAllIncomeTotals = true;
    }

    /// <summary>
    /// Rebuilt from scratch from every stored estimate. The bars are pushed only once the model is
    /// assigned to the game UI, with values cast to int and truncated.
    /// </summary>
    void UpdateAllIncomeTotals() {
        lastIncomeTotal.Clear();
        foreach (PointValueSet pvs in incomeEstimates.Values) {
            lastIncomeTotal += pvs;
        }

        if (model.assignedToGameUI) {
            RenderThread.Do(() => {
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.ecologyBar.SetIncome((int)lastIncomeTotal[PointType.Ecology]);
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.scienceBar.SetIncome((int)lastIncomeTotal[PointType.Science]);
            });
        }
    }

    public int GetEstimatedIncome(PointType type)
    {
        // Reads the last computed sum, which can lag one Update behind newly reported estimates.
        return (int)lastIncomeTotal[type];
    }

    void ChangeMoneyHistory(MoneyType moneyType, int v) {
        CurrentMoneyHistory()[moneyType] += v;
        moneyHistoryChanged = true;
    }

    AutoPrimitiveDictionary<MoneyType, int> CurrentMoneyHistory() {
        // Needs a non-empty list, which OnCreate ensures.
        return moneyHistoryByType[moneyHistoryByType.Count - 1];
    }

    public List<AutoPrimitiveDictionary<MoneyType, int> > GetMoneyHistory() {
        // Reading clears the change flag, so IsMoneyHistoryChanged reports false until the next
        // change.
        moneyHistoryChanged = false;
        return moneyHistoryByType;
    }

    internal int GetFirstDayOfHistory()
    {
        return firstDayOfHistory;
    }

    internal int GetPointHistory(PointType pointType) {
        return pointHistoryByType[pointType];
    }

    internal bool IsMoneyHistoryChanged() {
        return moneyHistoryChanged;
    }

    public void ResetPointHistory(PointType pointType) {
        pointHistoryByType[pointType] = 0;
    }

    /// <summary>
    /// Pays a point total out in bubbles, one bubble every period ticks starting at nextTick.
    /// CompareTo orders chains by nextTick.
    /// </summary>
    public class PointChain : IComparable<PointChain> {
        public int nextTick;
        public int period;
        public int remainingPoints;
        public SerializableVector3 where;
        public PointValueSet pointSums;
        public int pointsPerBubble = 1;

        public PointChain() {}

        public PointChain(PointValueSet pointSums, Vector3 where, int startTick, int totalDuration) {
            if (totalDuration == 0) {
                totalDuration = 12;
            }
            nextTick = startTick;
            foreach (float f in pointSums.Values) {
                // Each value is rounded separately before summing, so 2.4 and 2.4 give 4, not 5.
                remainingPoints += Mathf.RoundToInt(f);
            }
            // The division is done in floats before the ceiling, so 12 ticks over 5 points gives
            // period 3. A total that rounds to 0 points is divided as 1.
            period = Mathf.Max(1, Mathf.CeilToInt((float)totalDuration / Mathf.Max(1, remainingPoints)));
            // Period is doubled until it reaches at least 12 ticks, and each doubling doubles the
            // bubble size. The last bubble is trimmed in Update so the chain never awards more
            // than its total.
            while (period < 12) {
                // Continuing the 5-point, 12-tick case: period 3 doubles to 6 then 12, and
                // pointsPerBubble grows to 4. The chain pays 4 and then 1, twelve ticks apart.
                period *= 2;
                pointsPerBubble *= 2;
            }
            this.pointSums = pointSums; 
            this.where = where;
        }

        /// <summary>
        /// Pays at most one bubble per call. nextTick advances from its previous value, so a chain
        /// that fell behind catches up one bubble per tick.
        /// </summary>
        public bool Update(int currentTickNumber) {
            if (nextTick <= currentTickNumber) {
                nextTick += period;
                if (remainingPoints > 0 && pointsPerBubble > remainingPoints) {
                    pointsPerBubble = remainingPoints;
                }
                remainingPoints -= pointsPerBubble;
                return true;
            }
            return false;
        }

        public int CompareTo(PointChain other) {
            if (nextTick > other.nextTick) {
                return 1;
            }
            if (nextTick < other.nextTick) {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Picks the type with the largest truncated remaining amount, with ties going to the first
        /// in key order, then charges the bubble to it.
        /// </summary>
        public PointType GetHighestPointType(int pointsPerBubble) {
            PointType bestType = PointType.Ecology;
            int bestAmount = -1;
            foreach (PointType key in pointSums.Keys) {
                int amount = (int)pointSums[key];
                if (bestAmount == -1 || amount > bestAmount) {
                    bestType = key;
                    bestAmount = amount;
                }
            }
            pointSums[bestType] -= pointsPerBubble;
            return bestType;

        }
    }

    /// <summary>
    /// Keys of the daily money-history buckets.
    /// </summary>
    public enum MoneyType {
        None,
        EntranceTickets,
        StaffSalaries,
        Electricity,
        Building,
        AnimalFood,
        EquipmentParts,
        FoodAndDrinkCosts,
        FoodAndDrinkSales,
        GiftShopSales,
        GiftShopCosts,
        Gift,
        DailyGrant,
        Livestock,
    }

    /// <summary>
    /// Steps prestige by one point toward the prestige list's target. After each step the wait is
    /// speed / |error|^0.3, capped at maxTicksBetweenPrestigeChange. For example, a speed of 60
    /// with error 8 gives 60/1.87 ≈ 32 ticks, so larger gaps close faster. Up and down use separate
    /// speeds.
    /// </summary>
    private void DoPrestigeCalc() {
        if (prestigeCannotDropForTicks > 0) {
            prestigeCannotDropForTicks--;
        }
        int error = model.playerData.prestigeList.GetTargetPrestige() - points[PointType.Prestige];
        if (error != 0) {
            prestigeMoveTimer--;
            if (prestigeMoveTimer <= 0) {
                // During the no-drop window a downward step is skipped, but the timer still
                // resets, so the next attempt waits a full interval.
                if (prestigeCannotDropForTicks <= 0 || error > 0) {
                    // The result is clamped at zero.
                    points[PointType.Prestige] = Mathf.Max(0, points[PointType.Prestige] + Utility.Sign(error));
                }
                if (error < 0) {
                    prestigeMoveTimer = Mathf.Min(Parameters.values.maxTicksBetweenPrestigeChange, Mathf.RoundToInt(Parameters.values.prestigeChangeSpeedDown / Mathf.Pow(Mathf.Abs(error), 0.3f)));
                }
                else if (error > 0) {
                    prestigeMoveTimer = Mathf.Min(Parameters.values.maxTicksBetweenPrestigeChange, Mathf.RoundToInt(Parameters.values.prestigeChangeSpeedUp / Mathf.Pow(Mathf.Abs(error), 0.3f)));
                }
                RenderThread.Do(() =>
                {
                    SingletonPrefab<Backbone>.instance.gameUI.gameBar.prestigeBar.SetIncome(
                        GetCurrentPrestigeRating(),
                        IsAtMaxRank() ? 0 : rank.nextRankAt,
                        rankNumber
                   );
                });
                CheckForRankUp();
            }
        }
    }

    /// <summary>
    /// Does not rank up itself. It queues a forced pause with the rank-up statement, and it queues
    /// nothing when a rank-up pause is already active. Achievements are checked on every call.
    /// </summary>
    private void CheckForRankUp()
    {
        if (GetCurrentPrestigeRating() >= rank.nextRankAt && !IsAtMaxRank()) {
            if (!model.dateAndTimeData.IsAlreadyRankUpForcePause()) {
                // When we're already paused because of something we don't want it to up a second time
                model.dateAndTimeData.AddForcedPausedState(new ForcedPause { 
                    statementCode = "rankUpPrestige",
                    image = "prestige",
                    ignoreColorBlock = true,
                    researchWindow = PointType.Prestige
            });
            }
        }
        CheckForRankAchievements();
    }


    public bool IsAtMaxRank()
    {
        return rankNumber >= (model.gameParameters.maxRank - 1);
    }

    internal int GetCurrentPrestigeRating()
    {
        // Rating = stepped Prestige point + basePrestige.
        return points[PointType.Prestige] + basePrestige;
    }

    public Rank GetRankByIndex(int rankNumber)
    {
        // Indexes the ranks list directly with no bounds check.
        return model.gameParameters.ranks[rankNumber];
    }

    public Rank GetCurrentRank()
    {
        return rank;
    }

    /// <summary>
    /// The cached rank is refreshed so CheckForRankUp compares against the new rank's threshold.
    /// </summary>
    internal void RankUp()
    {
        rankNumber++;
        rank = GetRankByIndex(rankNumber);
        model.playerData.unlockableManager.AutoUnlockStuff(false);
        model.playerData.unlockableManager.UpdateUnlockableSpecs();

        RenderThread.Do(() => {
            if (SingletonPrefab<Backbone>.instance.gameUI != null) {
                SingletonPrefab<Backbone>.instance.gameUI.UpdateOnRankUp();
            }
        });
    }

    internal int GetEntrancePrice() {
        if (model.gameParameters.noEntrancePrice) {
            return 0;
        }
        return model.gameParameters.GetEntrancePrice(rankNumber);
    }

    internal int GetLatestOperatingProfit() {
        if (moneyHistoryByType.Count < 2) {
            return 0;
        }
        // Uses the second-to-last bucket, the last completed day, because the final bucket is
        // today's. With fewer than two buckets it returns 0.
        var mhBD = moneyHistoryByType[moneyHistoryByType.Count - 2];
        return
            mhBD[MoneyType.EntranceTickets] +
            mhBD[MoneyType.FoodAndDrinkSales] +
            mhBD[MoneyType.FoodAndDrinkCosts] + // Should be negative!!
            mhBD[MoneyType.GiftShopSales] +
            mhBD[MoneyType.GiftShopCosts]; // Should be negative!!
    }

    /// <summary>
    /// Runs only at rankNumber 11 with a scenario setup present. The first matching scenario and
    /// difficulty sets its achievement, and quickStart also needs every Ecology unlockable. The
    /// flag stops it from firing again on this instance.
    /// </summary>
    private void CheckForRankAchievements() {
        // Once ranked up, achievements are checked for during rank up.
        if (rankNumber == 11 && !setRankUpAchievementAlready && model.scenarioSetup != null) {
            if (model.scenarioSetup.id == "standard" && model.gameParameters.IsDifficultyOneOf(SandBox.normal.id, SandBox.hard.id, SandBox.brutal.id)) {
                SingletonPrefab<Backbone>.instance.storefront.SetAchievement("standard_sandbox_rank_12");
                setRankUpAchievementAlready = true;
            } else if (model.scenarioSetup.id == "limitedSupply" && model.gameParameters.IsDifficultyOneOf(SandBox.normal.id, SandBox.hard.id, SandBox.brutal.id)) {
                SingletonPrefab<Backbone>.instance.storefront.SetAchievement("limited_sandbox_rank_12");
                setRankUpAchievementAlready = true;
            } else if (model.scenarioSetup.id == "quickStart" && model.gameParameters.IsDifficultyOneOf(SandBox.hard.id, SandBox.brutal.id) && model.playerData.unlockableManager.EverythingUnlocked(PointType.Ecology)) {
                SingletonPrefab<Backbone>.instance.storefront.SetAchievement("quick_sandbox_everything_unlocked");
                setRankUpAchievementAlready = true;
            }
        }
    }
}
