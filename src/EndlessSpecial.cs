/*
 * Loads an endless-mode special event from dynamic-content XML into two static stored lists, one
 * of rewards and one of events, then patches events with extra end dates from a second XML
 * document. Events hold references to the shared Reward objects, looked up by id, so Obtained
 * flags and shop discounts are shared by every event that lists a reward. A reward may carry a
 * dated count table, interpolated over time, that the UI shows as items left and that CanShow uses
 * to hide the event once it reaches zero. Load must fill Rewards before any SpecialEvent is built,
 * and Events before extra ends are applied.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zenmetor.Localization;

public static class EndlessSpecial
{
		/// <summary>
		/// One prize tier: a shop item id, a discount fraction and a score threshold. Obtained is
		/// read from storage under a key built from Id when the reward is constructed.
		/// </summary>
		public class Reward
		{
				public readonly int Id;
				public readonly string ItemId;
				/// <summary>
				/// Only values strictly between 0 and 1 change the price in ApplyDiscount; in
				/// InitPlate a value of 1 or more shows the Free badge instead of Sale.
				/// </summary>
				public readonly float Discount;
				public readonly int Score;

				/// <summary>
				/// Nothing in this class writes this flag back to storage.
				/// </summary>
				public bool Obtained = false;

				private readonly FakeCount _fakeCount;

				public Reward(XmlNode node)
				{
						Id = XmlHelper.GetIntAttribute(node, "id");
						ItemId = XmlHelper.GetStringAttribute(node, "itemId");
						Discount = XmlHelper.GetFloatAttribute(node, "discount");
						Score = XmlHelper.GetIntAttribute(node, "score");
						Obtained = StorageHelper.ReadBool("EndlessSpecialEvent_IsRewardObtained_" + Id, false);

						// The count table sits beside the rewards container under the reward
						// node's grandparent, named countTable plus the id, so reward 3 reads
						// countTable3. If it is absent, _fakeCount stays null and the count
						// getters return -1.
						XmlNode parentNode = node.ParentNode.ParentNode;
						string id = "countTable" + Id;
						XmlNode countTable = parentNode[id];
						if (countTable != null)
						{
								XmlNodeList values = countTable.SelectNodes("value");
								_fakeCount = new FakeCount(values);
						}
				}

				/// <summary>
				/// Without a count table the extra end node is ignored for this reward.
				/// </summary>
				public void ApplyExtraEnd(XmlNode node)
				{
						if (HasFakeCount())
						{
								_fakeCount.ApplyExtraEnd(node);
						}
				}

				/// <summary>
				/// Callers must check HasFakeCount, as CanShow does, before treating the result as
				/// a count, since -1 means no table.
				/// </summary>
				public int GetCurrentFakeCount(DateTime now)
				{
						if (!HasFakeCount())
						{
								return -1;
						}
						return _fakeCount.GetCurrentFakeCount(now);
				}

				public int GetInitialFakeCount()
				{
						return HasFakeCount() ? _fakeCount.GetInitialFakeCount() : -1;
				}

				public bool HasFakeCount()
				{
						return _fakeCount != null;
				}

				public InventoryShopItem FindItem()
				{
						return Singleton.ShopConfig.FindItemById(ItemId) as InventoryShopItem;
				}

				/// <summary>
				/// Each call scales the current price of the shared shop item again and overwrites
				/// oldPrice, so SpecialEvent.ApplyDiscounts calls this for at most one obtained
				/// reward per item.
				/// </summary>
				public void ApplyDiscount()
				{
						if (!Obtained) return;
						if (Discount > 0 && Discount < 1)
						{
								InventoryShopItem item = FindItem();
								if (item != null)
								{
										item.oldPrice = item.price;
										// For example, price 999 with Discount 0.3 gives 699.3,
										// floored to 699.
										item.price = Mathf.FloorToInt(item.price * (1 - Discount));
										item.isOnSale = true;
								}
						}
				}

				/// <summary>
				/// Fills a store plate for this reward. A null tier marks the untiered list: the
				/// tier text keeps no tier name, and the points label and green tick are removed.
				/// </summary>
				public void InitPlate(InventoryStoreFrontItemPlate plate, bool shouldBuyButtonBeAvailable, int? tier)
				{
						InventoryShopItem item = FindItem();
						if (item == null) return;
						bool isGunUpgrade = item is WeaponShopItem;

						//Buy button is destroyed for Armory items
						GameObject buyButton = Utils.FindObject(plate.gameObject, "BuyButtonOffset");
						// Only weapon items can keep the buy button, and only when the caller asks
						// for it.
						shouldBuyButtonBeAvailable &= isGunUpgrade;
						if (buyButton != null && !shouldBuyButtonBeAvailable)
						{
								GameObject.DestroyImmediate(buyButton);
						}

						SpriteText tierText = Utils.FindComponent<SpriteText>(plate.transform, "TierText");
						if (tierText != null)
						{
								if (tier.HasValue)
								{
										tierText.Text = GetLocalizedRewardTierName(tier.Value);
								}
								else
								{
										tierText.name = "ShopPlateName";
								}
						}

						plate.Init(item, false, false);

						if (tierText != null)
						{
								TextScale textScale = tierText.GetComponent<TextScale>();
								if (textScale != null) textScale.Scale();
						}

						LocalizationComponent priceText = Utils.FindComponent<LocalizationComponent>(plate.transform, "PrizePointsNumber");
						priceText.SetStringFormat(priceText.Id, Utils.SplitWithCommas(Score));

						// The green tick stays only on obtained rewards in a tiered list.
						if (!Obtained || !tier.HasValue)
						{
								GameObject.DestroyImmediate(Utils.FindObject(plate.gameObject, "GreenTickIcon"));
						}

						// Untiered plates lose the points label; non-weapon plates also lose their
						// background.
						if (!tier.HasValue)
						{
								GameObject.DestroyImmediate(Utils.FindObject(plate.gameObject, "PrizePointsNumber"));
								if (!isGunUpgrade)
								{
										GameObject.DestroyImmediate(Utils.FindObject(plate.gameObject, "Background"));
								}
						}

						GameObject badges = Utils.FindObject(plate.gameObject, "Badges");
						if (badges != null)
						{
								if (isGunUpgrade)
								{
										GameObject sale = badges.transform.FindChild("Sale").gameObject;
										// A Discount of 0.3 keeps the Sale badge showing 30; at 1
										// or above only the Free badge is kept.
										if (Discount < 1)
										{
												GameObject.DestroyImmediate(badges.transform.FindChild("Free").gameObject);
												LocalizationComponent saleText = Utils.FindComponent<LocalizationComponent>(sale, "SaleText");
												saleText.SetStringFormat(saleText.Id, Mathf.FloorToInt(Discount * 100));
										}
										else
										{
												GameObject.DestroyImmediate(sale);
										}
								}
								else
								{
										GameObject.DestroyImmediate(badges);
								}
						}

						BuyEquipEquippedHandler buyButtonHandler = Utils.FindComponent<BuyEquipEquippedHandler>(plate.transform, "BuyButton");
						if (buyButtonHandler != null)
						{
								// The purchase callback reports the discount as a whole
								// percentage, for example 0.25 becomes 25.
								buyButtonHandler.AddItemPurchaisedAction(
												() =>
												{
														SpecialAnalyticsKontagent.WeaponBought((int)(Discount * 100));
												}
												);
						}
						
				}

				/// <summary>
				/// Builds the key from the number, so tier 2 reads "tier_2"; ShowNextAndGrandPrizes
				/// passes 0.
				/// </summary>
				public static string GetLocalizedRewardTierName(int tier)
				{
						return Strings.GetString("tier_" + tier);
				}

				/// <summary>
				/// Holds (date, count) points read from XML; the count at a moment is linearly
				/// interpolated between the nearest points on each side and clamped to the outer
				/// values beyond them.
				/// </summary>
				private class FakeCount
				{
						private struct Value
						{
								public DateTime Date;
								public int Count;

								public Value(DateTime date, int count)
								{
										Date = date;
										Count = count;
								}
						}

						private List<Value> _values;

						public FakeCount(XmlNodeList nodes)
						{
								_values = new List<Value>();
								foreach (XmlNode node in nodes)
								{
										Value v = new Value();
										// If the date does not parse, TryParse leaves Date at
										// DateTime.MinValue.
										DateTime.TryParse(XmlHelper.GetStringAttribute(node, "Date"), out v.Date);
										v.Count = XmlHelper.GetIntAttribute(node, "Count");
										_values.Add(v);
								}
						}

						/// <summary>
						/// Freezes the count at uploadDate, drops every later point, then adds a
						/// point of zero at endDate, so the count falls linearly to zero by the new
						/// end. Example: points (day 0, 100) and (day 10, 50), uploadDate day 5 and
						/// endDate day 15 leave (0, 100), (5, 75), (15, 0).
						/// </summary>
						public void ApplyExtraEnd(XmlNode node)
						{
								DateTime uploadDate = new DateTime();
								DateTime.TryParse(XmlHelper.GetStringAttribute(node, "uploadDate"), out uploadDate);
								// Taken before RemoveAll so the value still reflects the later
								// points that are about to be dropped.
								int fakeCount = GetCurrentFakeCount(uploadDate);
								DateTime endDate = new DateTime();
								DateTime.TryParse(XmlHelper.GetStringAttribute(node, "endDate"), out endDate);
								int zero = 0;
								_values.RemoveAll(delegate(Value v) { return v.Date > uploadDate; });
								_values.Add(new Value(uploadDate, fakeCount));
								_values.Add(new Value(endDate, zero));
						}

						/// <summary>
						/// Uses the first point in file order, not the earliest date; an empty
						/// table gives 0.
						/// </summary>
						public int GetInitialFakeCount()
						{
								return _values.Count > 0 ? _values[0].Count : 0;
						}

						/// <summary>
						/// Scans every point, so the list need not be sorted. An exact date match
						/// returns at once; otherwise it keeps the latest earlier point and the
						/// earliest later point.
						/// </summary>
						public int GetCurrentFakeCount(DateTime now)
						{
								Value? leftValue = null;
								Value? rightValue = null;

								foreach (Value value in _values)
								{
										if (value.Date == now) return value.Count;

										if (value.Date < now)
										{
												if (!leftValue.HasValue || value.Date > leftValue.Value.Date)
												{
														leftValue = value;
												}
										}
										else //value.Date > now
										{
												if (!rightValue.HasValue || value.Date < rightValue.Value.Date)
												{
														rightValue = value;
												}
										}
								}

								// No points gives 0; before the first point or after the last, the
								// nearest point's count is used unchanged.
								if (!leftValue.HasValue && !rightValue.HasValue) return 0;
								if (!leftValue.HasValue) return rightValue.Value.Count;
								if (!rightValue.HasValue) return leftValue.Value.Count;

								TimeSpan delta = rightValue.Value.Date - leftValue.Value.Date;
								// Example: left (day 0, 100), right (day 10, 50), now day 3.3
								// gives fraction 0.33, Lerp 83.5, floored to 83.
								return Mathf.FloorToInt(Mathf.Lerp(leftValue.Value.Count, rightValue.Value.Count, (float)(now - leftValue.Value.Date).Ticks / delta.Ticks));
						}
				}
		}

		/// <summary>
		/// One scheduled event; its fields come from XML attributes and Timing is given the raw
		/// start and end strings.
		/// </summary>
		public class SpecialEvent
		{
				public readonly string NameId;
				public readonly string SceneId;
				public readonly int ZoneId;
				public readonly string WaveSet;
				public readonly float MissionDuration;
				public readonly int UnlockLevel;
				public readonly string RulesNameId;
				public readonly ShopOverride.Override.Timing Timing = new ShopOverride.Override.Timing();
				public readonly List<Reward> StepsRewards = new List<Reward>();

				public SpecialEvent(XmlNode node)
				{
						NameId = XmlHelper.GetStringAttribute(node, "nameId");
						SceneId = XmlHelper.GetStringAttribute(node, "sceneID");
						ZoneId = XmlHelper.GetIntAttribute(node, "zoneID");
						WaveSet = XmlHelper.GetStringAttribute(node, "waveSet");
						MissionDuration = XmlHelper.GetFloatAttribute(node, "missionDuration");
						UnlockLevel = XmlHelper.GetIntAttribute(node, "unlockLevel");
						RulesNameId = XmlHelper.GetStringAttribute(node, "rulesNameId");
						Timing.strStart = XmlHelper.GetStringAttribute(node, "start");
						Timing.strEnd = XmlHelper.GetStringAttribute(node, "end");
						List<int> intList = new List<int>();
						// Reward ids not found in Rewards are skipped silently; the list keeps XML
						// order, which GetNextReward and GrandReward depend on.
						XmlHelper.GetIntList(node, "stepsRewards", intList);
						foreach (int r in intList)
						{
								int id = r;
								Reward reward = Rewards.Find(item => item.Id == id);
								if (reward == null) continue;
								StepsRewards.Add(reward);
						}
				}

				/// <summary>
				/// Clears Obtained on every reward in the global list, not only this event's steps,
				/// and only in memory.
				/// </summary>
				public void ResetRewards()
				{
						for (int i = 0; i < Rewards.Count; ++i)
						{
								Rewards.GetItem(i).Obtained = false;
						}
				}

				/// <summary>
				/// An obtained reward is applied only if no other obtained reward for the same item
				/// has a larger discount, or an equal one at a later index. Example: gun A at 0.2
				/// (index 0) and 0.5 (index 2) applies only index 2; two at 0.3 apply only the
				/// later.
				/// </summary>
				public void ApplyDiscounts()
				{
						for (int i = 0; i < Rewards.Count; ++i)
						{
								Reward current = Rewards.GetItem(i);
								if (current.Obtained)
								{
										bool shouldApplyDiscount = true;

										for (int j = 0; j < Rewards.Count; ++j)
										{
												if (j == i) continue;
												Reward other = Rewards.GetItem(j);
												if (other.Obtained && other.ItemId == current.ItemId && (other.Discount > current.Discount || (other.Discount == current.Discount && j > i)))
												{
														shouldApplyDiscount = false;
														break;
												}
										}

										if (shouldApplyDiscount)
										{
												current.ApplyDiscount();
										}
								}
						}
				}

				/// <summary>
				/// Checks every reward in the global list; an empty list gives true.
				/// </summary>
				public bool Obtained()
				{
						for (int i = 0; i < Rewards.Count; ++i)
						{
								Reward current = Rewards.GetItem(i);
								if (!current.Obtained) return false;
						}

						return true;
				}

				/// <summary>
				/// Returns the first step in list order whose threshold is above score and that is
				/// not obtained, or null. With thresholds 1000, 5000, 20000 and score 5000, the
				/// 20000 reward is returned.
				/// </summary>
				public Reward GetNextReward(int score)
				{
						foreach (Reward reward in StepsRewards)
						{
								if (reward.Score <= score || reward.Obtained) continue;
								return reward;
						}
						return null;
				}

				/// <summary>
				/// The last step in XML order; indexing an empty StepsRewards throws.
				/// </summary>
				public Reward GrandReward
				{
						get
						{
								return StepsRewards[StepsRewards.Count - 1];
						}
				}

				/// <summary>
				/// Hidden when the player level is below UnlockLevel, when there is no close range
				/// or it does not contain the zero-length range at now, or when any step reward
				/// with a count table has dropped to 0 or below.
				/// </summary>
				public bool CanShow()
				{
						if (UnlockLevel > Singleton.Player.Level)
						{
								return false;
						}
						DateTime utcNow = Utils.GetCurrentUTCDateTime();

						ShopOverride.Override.TimeRange nowTimeRange = new ShopOverride.Override.TimeRange(utcNow, TimeSpan.Zero);
						ShopOverride.Override.TimeRange closeTimeRange = Timing.GetCloseRange(utcNow);

						if (closeTimeRange == null || !closeTimeRange.Intersects(nowTimeRange))
						{
								return false;
						}

						foreach (Reward reward in StepsRewards)
						{
								if (reward.HasFakeCount() && reward.GetCurrentFakeCount(utcNow) <= 0)
								{
										return false;
								}
						}
						return true;
				}

				public void ApplyExtraEnd(XmlNode node)
				{
						// The same node goes to every step reward, so all their count tables get
						// the same upload and end dates.
						for (int i = 0; i < StepsRewards.Count; ++i)
						{
								Reward current = StepsRewards[i];
								current.ApplyExtraEnd(node);
						}
				}

				/// <summary>
				/// With shouldShowGrandReward, lists the mission manager's obtained rewards;
				/// otherwise this event's steps without the grand reward. obtainedOnly builds
				/// untiered plates; otherwise the tier is the 1-based list position.
				/// </summary>
				public void ShowRewardsList(Transform parent, bool shouldShowGrandReward, bool obtainedOnly)
				{
						UIScrollList list = Utils.FindComponent<UIScrollList>(parent, "List");

						List<Reward> obtainedList = null;
						if (shouldShowGrandReward)
						{
								obtainedList = Singleton.MissionManager.EndLessManager.ObtainedRewards;
						}
						else
						{
								obtainedList = this.StepsRewards;
						}

						for (int i = 0; i < obtainedList.Count; ++i)
						{
								Reward reward = obtainedList[i];
								if (!shouldShowGrandReward && reward == GrandReward)
								{
										continue;
								}

								InventoryShopItem item = reward.FindItem();
								if (item == null) continue;

								WeaponShopItem gunUpgradeItem = item as WeaponShopItem;

								//meant for gun upgrades
								bool applyDiscount = gunUpgradeItem != null && reward.Obtained && reward.Discount < 1;
								if (applyDiscount)
								{
										//apply discount only for the latest upgrade for each weapon
										for (int j = i + 1; j < StepsRewards.Count; ++j)
										{
												Reward latterReward = StepsRewards[j];
												if (!latterReward.Obtained) continue;
												WeaponShopItem latterUpgrade = latterReward.FindItem() as WeaponShopItem;
												if (latterUpgrade == gunUpgradeItem)
												{
														applyDiscount = false;
														break;
												}
										}
								}

								GameObject plateGameObject = null;
								// Non-weapon items use the small prefab, weapon items the large
								// one.
								if (gunUpgradeItem == null)
								{
										plateGameObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Endless/PrizeWindow.prefab");
								}
								else
								{
										plateGameObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Endless/PrizeLargeWindow.prefab");
								}

								InventoryStoreFrontItemPlate plate = plateGameObject.GetComponent<InventoryStoreFrontItemPlate>();
								if (plate == null) continue;
								if (obtainedOnly)
								{
										reward.InitPlate(plate, applyDiscount, null);
								}
								else
								{
										// Skipped entries still count, so if the entry at index 2
										// is skipped the next plate gets tier 4.
										reward.InitPlate(plate, applyDiscount, i + 1);
								}

								// Added after InitPlate, so ScanChildren sees the plate with its
								// removed parts already gone.
								UIListItemContainer container = plate.gameObject.AddComponent<UIListItemContainer>();
								container.ScanChildren();

								list.AddItem(container);
						}
				}

				/// <summary>
				/// True when the mission manager's event has its grand reward obtained, or when no
				/// step reward remains above the current total score.
				/// </summary>
				public bool IsGrandRewardObtained()
				{
						if (Singleton.MissionManager.EndLessManager.SpecialEvent.GrandReward.Obtained)
						{
								return true;
						}

						return GetNextReward(World.UnitScore.GetTotalScore()) == null;
				}

				public void ShowNextAndGrandPrizes(Transform parent, bool wasMissionOver)
				{
						Transform nextPrize = Utils.FindTransform(parent, "NextPrize");
						Transform grandPrize = Utils.FindTransform(parent, "GrandPrize");

						InventoryStoreFrontItemPlate nextPrizePlate = Utils.FindComponent<InventoryStoreFrontItemPlate>(nextPrize, "PrizeLargeWindow");
						InventoryStoreFrontItemPlate grandPrizePlate = Utils.FindComponent<InventoryStoreFrontItemPlate>(grandPrize, "PrizeGrandWindow");

						// The stored best score is the fallback; the live total score replaces it
						// while the world exists and is ready.
						int bestScore = StorageHelper.ReadInt("EndlessSpecialEvent_BestScore", 0);
						Reward nextReward = GetNextReward(bestScore);
						if (World.Instance != null && World.Ready)
						{
							nextReward = GetNextReward(World.UnitScore.GetTotalScore());
						}
						
						// When no reward remains or the next one is the grand reward, the
						// next-prize slot is removed and the grand plate moved to x = 0.
						if (nextReward != null && nextReward != GrandReward)
						{
								nextReward.InitPlate(nextPrizePlate, false, 0);
						}
						else
						{
								GameObject.DestroyImmediate(nextPrize.gameObject);
								Vector3 grandPlatePos = grandPrize.localPosition;
								grandPlatePos.x = 0;
								grandPrize.localPosition = grandPlatePos;
						}


						GrandReward.InitPlate(grandPrizePlate, false, 0);
						UpdateItemsLeft(grandPrizePlate.transform);
				}

				/// <summary>
				/// Called every frame by EndlessSpecialPopup.Update to show the grand reward's
				/// current count.
				/// </summary>
				public void UpdateItemsLeft(Transform parent)
				{
						AlignedParent alignParent = Utils.FindComponent<AlignedParent>(parent, "ItemsLeftOffset");
						SpriteText text = Utils.FindComponent<SpriteText>(alignParent.transform, "ItemsLeftNumber");
						text.Text = Utils.SplitWithCommas(GrandReward.GetCurrentFakeCount(Utils.GetCurrentUTCDateTime()));
						// Realigns the children after the number's width may have changed.
						alignParent.UpdateChildren();
				}

		}


    public const string LOCAL_FILENAME = "EndlessSpecial";
		public const string LOCAL_FILENAME_EXTRA_ENDS = "EndlessSpecialExtraEnds";

		/// <summary>
		/// Filled by LoadFromConfig; null until Load has run.
		/// </summary>
		public static Utils.StoredList<Reward> Rewards;
    public static Utils.StoredList<SpecialEvent> Events;

		/// <summary>
		/// Extra ends are applied after the main config because they look up events already in
		/// Events.
		/// </summary>
		public static void Load()
		{
				XmlDocument doc = Utils.LoadDynamicContentXmlDocument(LOCAL_FILENAME);
				LoadFromConfig(doc["endlessSpecial"]);
				LoadExtraEnds();
		}

		public static void LoadExtraEnds()
		{
				XmlDocument doc = Utils.LoadDynamicContentXmlDocument(LOCAL_FILENAME_EXTRA_ENDS);
				LoadExtraEnds(doc["endlessSpecialExtraEnds"]);
		}

		private static void LoadFromConfig(XmlNode doc)
		{
				// Rewards are loaded before events because the SpecialEvent constructor finds its
				// steps in Rewards.
				XmlNode rewardsNode = doc["rewards"];
				XmlNodeList rewardNodes = rewardsNode.SelectNodes("reward");
				Rewards = new Utils.StoredList<Reward>();
				foreach (XmlNode rewardNode in rewardNodes)
				{
						Rewards.Add(new Reward(rewardNode));
				}

				XmlNode eventsNode = doc["events"];
				XmlNodeList eventNodes = eventsNode.SelectNodes("event");
				Events = new Utils.StoredList<SpecialEvent>();
				foreach (XmlNode eventNode in eventNodes)
				{
						Events.Add(new SpecialEvent(eventNode));
				}
		}

		/// <summary>
		/// Entries match events by nameId; unknown names are ignored, and if several events share a
		/// name only the first found is changed.
		/// </summary>
		private static void LoadExtraEnds(XmlNode root)
		{
				XmlNodeList eventNodes = root.SelectNodes("event");
				foreach (XmlNode eventNode in eventNodes)
				{
						string eventName = XmlHelper.GetStringAttribute(eventNode, "nameId");
						SpecialEvent eventToEdit = Events.Find(e => e.NameId == eventName);
						if (eventToEdit != null)
						{
								eventToEdit.ApplyExtraEnd(eventNode);
						}
				}
		}
}
