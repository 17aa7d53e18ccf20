/*
 * Ranks countries by player count and handles how players look: it loads outfit, animation and
 * grunt-sound tables once, generates a player's outfit, animations, grunt, face and head sizes at
 * random, and reads and writes the text code that describes them. LoadConfiguration has to run
 * before GeneratePlayer, because generation reads the Formation slot data, AnimationSets and
 * PhotoLoaders that it fills. GeneratePlayer can end by passing a configured style string to
 * ParseOutfitCode, which overrides the random values. BuildOutfitString writes the same "v2"
 * format back, leaving out any field equal to the default the parser restores on reset.
 * ParseTalents, ParseBitmask and the Ini path helpers are small parsers and lookups.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	internal int[] RankCountries(bool log = true)
	{
		// Both arrays are allocated together on the first call and then reused, so a later change
		// to CountryCount2 would not resize them.
		if (this.CountryPlayerCounts == null)
		{
			this.CountryPlayerCounts = new int[this.CountryCount2];
			this.CountryRanking = new int[this.CountryCount2];
		}
		int i;
		bool reported = false;
		for (i = 0; i < this.CountryCount2; i++)
		{
			this.CountryPlayerCounts[i] = this.CountCountryPlayers(i, true, false);
			this.CountryRanking[i] = i;
		}
		// Bubble sort of country indices by descending player count. It swaps only on a strict
		// less-than, so countries with equal counts keep their index order.
		for (i = 0; i < this.CountryCount2; i++)
		{
			for (int j = 0; j < this.CountryCount2 - 1; j++)
			{
				if (this.CountryPlayerCounts[this.CountryRanking[j]] < this.CountryPlayerCounts[this.CountryRanking[j + 1]])
				{
					ConfigStore.Swap<int>(ref this.CountryRanking[j], ref this.CountryRanking[j + 1]);
				}
			}
		}
		if (log)
		{
			Debug.Log("\n=====> Nb Players per Country\n");
			for (i = 0; i < this.CountryCount2; i++)
			{
				// The ranking is in descending order, so the first rank whose count is 1 or less
				// equals the number of countries with two or more players. If every country has
				// two or more, this line is never logged.
				if (!reported && this.CountryPlayerCounts[this.CountryRanking[i]] <= 1)
				{
					reported = true;
					Debug.LogFormat("==> NbCountries with 2 or more players = {0:D}\n", new object[]
					{
						i
					});
				}
				Debug.LogFormat("\t{0,3:D} - {1} ({2}): {3,2:D}\n", new object[]
				{
					i + 1,
					this.Countries[this.CountryRanking[i]].Venue,
					this.Countries[this.CountryRanking[i]].FirstName,
					this.CountryPlayerCounts[this.CountryRanking[i]]
				});
			}
		}
		// The returned counts are indexed by country, not by rank. Use CountryRanking to read them
		// in rank order.
		return this.CountryPlayerCounts;
	}

	internal void ParseTalents(CPlayerBnk player, string talents)
	{
		string[] parts = ConfigStore.Split(talents, ' ');
		int i;
		// Tokens are read as name/value pairs. Stopping before the last index means an odd
		// trailing token with no value is ignored.
		int last = parts.Length - 1;
		for (int j = 0; j < last; j += 2)
		{
			string text = parts[j];
			for (i = 0; i < 18; i++)
			{
				if (TournamentScheduler.TalentNames[i].Equals(text, StringComparison.OrdinalIgnoreCase))
				{
					// The value is parsed straight into player.Talent at the matched name's index.
					// A bad number logs a warning and still breaks, so i stays below 18 and the
					// unknown-name warning is not also logged.
					if (FixedMath.TryParseFloat(parts[j + 1], ref player.Talent[i]))
					{
						break;
					}
					Debug.LogWarningFormat("Warning: wrong format for number '{0}' in Talent list '{1}'", new object[]
					{
						parts[j + 1],
						talents
					});
					break;
				}
			}
			if (i == 18)
			{
				Debug.LogWarningFormat("Warning: '{0}' isn't a Talent in Talent list '{1}'", new object[]
				{
					text,
					talents
				});
			}
		}
	}

	internal void LoadConfiguration()
	{
		// Static guard: the tables are loaded once per process, whichever instance calls first.
		if (TournamentScheduler.IsInitialized)
		{
			return;
		}
		TournamentScheduler.IsInitialized = true;
		for (int i = 0; i < 15; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				Formation formation = CPlayerBnk.OutfitPresets[i];
				// Only the first pass (j == 0) looks for a section shared by both sexes. Otherwise
				// it falls back to a "Male_" or "Female_" section, and the second pass always uses
				// the "Female_" one.
				IniFile.CSection section = (j != 0) ? null : ConfigStore.Config.FindSection(formation.Name, false, false);
				bool shared = true;
				if (section == null)
				{
					string key = string.Format("{0}_{1}", (j != 0) ? "Female" : "Male", formation.Name);
					section = ConfigStore.Config.FindSection(key, false, false);
					shared = false;
				}
				CAssert.Check(section != null, "");
				if (section != null)
				{
					formation.NbPreset = section.GetInt("NbPreset", 0, true);
					// NbTypeFull defaults to -1 so that a missing key can be told apart and NbType
					// used instead.
					formation.Slots[j].Length = section.GetInt("NbTypeFull", -1, true);
					if (formation.Slots[j].Length < 0)
					{
						formation.Slots[j].Length = section.GetInt("NbType", 0, true);
					}
					formation.Slots[j].Delay = section.GetInt("NbModel", 0, true);
					bool listTexture = section.GetBool("ListTexture", false);
					// A negative NbModel means each type has its own model count. Each count comes
					// from its own table "Outfit/<section><k+1>" or from the keys NbModel1,
					// NbModel2, and so on.
					if (formation.Slots[j].Delay < 0)
					{
						formation.Slots[j].Steps = new int[formation.Slots[j].Length];
						if (listTexture)
						{
							formation.Slots[j].Targets = new Localizer.AnimationTable[formation.Slots[j].Length];
						}
						for (int k = 0; k < formation.Slots[j].Length; k++)
						{
							if (listTexture)
							{
								formation.Slots[j].Targets[k] = Localizer.LoadTable("Outfit/" + section.Name + (k + 1).ToString(), null);
								formation.Slots[j].Steps[k] = formation.Slots[j].Targets[k].Count();
							}
							else
							{
								formation.Slots[j].Steps[k] = section.GetInt("NbModel" + (k + 1).ToString(), 0, true);
							}
						}
					}
					else if (listTexture)
					{
						formation.Slots[j].Target = Localizer.LoadTable("Outfit/" + section.Name, null);
						formation.Slots[j].Length = formation.Slots[j].Target.Count();
					}
					formation.Slots[j].Enabled = listTexture;
					// FirstType 0 reserves type 0 as "none", so Length gains one extra entry.
					formation.IsLocked = (section.GetInt("FirstType", 0, true) == 0);
					// Start records the type count before the reserved "none" entry is added.
					formation.Slots[j].Start = formation.Slots[j].Length;
					if (formation.IsLocked)
					{
						formation.Slots[j].Length++;
					}
					// A shared section fills both slots at once, and the break skips the second
					// pass.
					if (shared)
					{
						formation.Slots[1 - j].CopyFrom(formation.Slots[j]);
						break;
					}
				}
			}
		}
		TournamentScheduler.AnimationSets = ArrayUtil.CreateArray<AnimationSelector>(69, true);
		for (int l = 0; l < 69; l++)
		{
			// Only entries 0–24 and 50–68 get a table. Entries 25–49 are created without one.
			if (l < 25 || l >= 50)
			{
				TournamentScheduler.AnimationSets[l].Table = Localizer.LoadTable("Animation/" + PlayerController.AnimNames[l], null);
			}
		}
		for (int m = 0; m < CPlayerBnk.OutfitPresets.Length; m++)
		{
			Formation preset = CPlayerBnk.OutfitPresets[m];
			preset.Owner = (BodyPartKind)m;
			CPlayerBnk.OutfitByName.Add(preset.Name.ToLowerInvariant(), preset);
		}
		for (int n = 0; n < 2; n++)
		{
			string name = PlayerController.GruntPrefix(n != 0);
			CPlayerBnk.PhotoLoaders[n] = Localizer.LoadTable("Sounds/" + name, null);
		}
	}

	internal void GeneratePlayer(CPlayerBnk player, RandomSource random, IniFile.CSection shortcuts = null, IniFile.CSection styles = null, string[] styleKeys = null, bool useFallback = false)
	{
		// The zone selects the row of PresetRestrictions used to filter grades below.
		int zone = this.Countries[(int)player.Country].Zone;
		for (int i = 0; i < 15; i++)
		{
			SOutfitCfg outfit = player.Outfit[i];
			Formation formation = CPlayerBnk.OutfitPresets[i];
			outfit.Title = formation.Name;
			outfit.Level = 0;
			outfit.IsSpecial = (random.NextFloat() < formation.Speed);
			if (formation.NbPreset == 0)
			{
				outfit.Grade = 0;
			}
			else if (i == 2)
			{
				// Slot 2 rerolls until the zone allows the grade. This needs at least one allowed
				// grade below NbPreset.
				do
				{
					outfit.Grade = (sbyte)random.NextInt(formation.NbPreset);
				}
				while (TournamentScheduler.PresetRestrictions[zone, (int)outfit.Grade] == 0);
			}
			else if (i == 3)
			{
				// Slot 3 accepts any grade of 3 or more. Below that, it rerolls only while the
				// zone disallows preset 0.
				do
				{
					outfit.Grade = (sbyte)random.NextInt(formation.NbPreset);
					if (outfit.Grade >= 3)
					{
						break;
					}
				}
				while (TournamentScheduler.PresetRestrictions[zone, 0] == 0);
			}
			else if (i == 4)
			{
				// Slot 4 rerolls grades of 4 or more while the zone disallows preset 0. A grade of
				// exactly 4 then gets one more unrestricted roll.
				do
				{
					outfit.Grade = (sbyte)random.NextInt(formation.NbPreset);
				}
				while (outfit.Grade >= 4 && TournamentScheduler.PresetRestrictions[zone, 0] == 0);
				if (outfit.Grade == 4)
				{
					outfit.Grade = (sbyte)random.NextInt(formation.NbPreset);
				}
			}
			else
			{
				outfit.Grade = (sbyte)random.NextInt(formation.NbPreset);
			}
			// Grades become 1-based, so a stored 0 means "no preset".
			if (formation.NbPreset != 0)
			{
				outfit.Grade += 1;
			}
			bool disabled = formation.IsDisabled(this.TourIndex);
			if (formation.Slots[this.TourIndex].Delay != 0)
			{
				float roll = random.NextFloat();
				if (i == 1)
				{
					// low and high depend on BirthAndCareerDates[4]. For 1990, low = 0.5 and high
					// ≈ 0.823, so an active scheduler gives tint 0 below 0.5, 1 below 0.823, 2 up
					// to 0.96 and 3 above that. The inactive case rotates the same bands to 3, 0,
					// 1 and 2, with a 0.99 cut-off.
					float low = 0.5f * Mathf.Min(1.5f, 3.5f / Mathf.Max(0.5f, Mathf.Max(0f, player.BirthAndCareerDates[4] - 1990f) + 3.5f));
					float high = 1f - 0.5f * Mathf.Min(1.5f, 5.5f / Mathf.Clamp(2000f - player.BirthAndCareerDates[4] + 5.5f, 0.5f, 20f));
					if (roll > ((!this.IsActive) ? 0.99f : 0.96f))
					{
						outfit.Tint = (byte)((!this.IsActive) ? 2 : 3);
					}
					else if (roll < low)
					{
						outfit.Tint = (byte)((!this.IsActive) ? 3 : 0);
					}
					else if (roll < Mathf.Max(high, (low + 1f) * 0.5f))
					{
						outfit.Tint = (byte)((!this.IsActive) ? 0 : 1);
					}
					else
					{
						outfit.Tint = (byte)((!this.IsActive) ? 1 : 2);
					}
				}
				else
				{
					int count = (!disabled) ? formation.Slots[this.TourIndex].Delay : formation.Slots[this.TourIndex].Length;
					if (i == 9)
					{
						// With three tints, earlier dates always get tint 0 and later ones get a
						// 15/55/30 split. For any other count, Tint is not assigned here.
						if (count == 3)
						{
							if (player.BirthAndCareerDates[4] < 1981f)
							{
								outfit.Tint = 0;
							}
							else
							{
								outfit.Tint = (byte)((roll < 0.15f) ? 0 : ((roll < 0.7f) ? 1 : 2));
							}
						}
					}
					else if (!this.IsActive && i == 0 && disabled)
					{
						// Two-pass weighted pick: index 2 weighs rareWeight and every other index
						// weighs 1. Pass 0 sums the weights and scales the roll, and pass 1
						// subtracts weights until the roll is used up. Example: count 3 gives
						// weights 1, 1, 0.6 and a total of 2.6. A roll of 0.5 becomes 1.3, which
						// is still positive after index 0 and falls to zero or below at index 1,
						// so the tint is 1.
						float total = 0f;
						float rareWeight = 0.2f + Mathf.Min(0.4f, (float)((int)((player.BirthAndCareerDates[4] - 90f) / 25f)));
						for (int pass = 0; pass < 2; pass++)
						{
							for (int k = 0; k < count; k++)
							{
								float weight = (k == 2) ? rareWeight : 1f;
								if (pass == 0)
								{
									total += weight;
								}
								else
								{
									roll -= weight;
									if (roll <= 0f)
									{
										outfit.Tint = (byte)k;
										break;
									}
								}
							}
							if (pass == 0)
							{
								roll *= total;
							}
						}
					}
					else
					{
						outfit.Tint = (byte)(roll * (float)count);
					}
				}
			}
			if (disabled)
			{
				// For disabled slots the tint indexes a type, so it is capped at the last valid
				// type.
				outfit.Tint = (byte)Mathf.Min(formation.Slots[this.TourIndex].Length - 1, (int)outfit.Tint);
			}
			float pick = 0f;
			int type = (int)outfit.Tint;
			if (formation.IsLocked)
			{
				// A locked formation reserves tint 0 for "none", which maps to type -1 here.
				type--;
			}
			// For disabled slots, the model count comes from the chosen type, and a locked
			// formation's reserved type 0 has none. Otherwise the slot's Length is used.
			int modelCount = disabled ? ((type < 0) ? 0 : formation.Slots[this.TourIndex].Steps[type]) : formation.Slots[this.TourIndex].Length;
			ushort model = 0;
			if (modelCount != 0)
			{
				pick = random.NextFloat();
				// Slot 14 gets a nonzero model only when pick is below 0.1. Multiplying by 10
				// spreads that tenth over the whole model range.
				if (i == 14)
				{
					if (pick < 0.1f)
					{
						model = (ushort)(pick * 10f * (float)modelCount);
					}
				}
				else
				{
					model = (ushort)(pick * (float)modelCount);
				}
			}
			// Unlocked formations have no "none" entry, so model and, for disabled slots, tint are
			// shifted to 1-based. Locked formations keep 0 as "none".
			if (!formation.IsLocked)
			{
				if (disabled)
				{
					outfit.Tint += 1;
				}
				model += 1;
			}
			else
			{
				if (i == 12)
				{
					// Slots 12 and 13 thin out particular models after the pick. Slot 12 keeps a
					// nonzero model only 6% of the time. Slot 13 keeps models 4 and 6 only 20% of
					// the time and turns model 5 into model 3 35% of the time.
					if (model != 0 && random.NextFloat() < 0.94f)
					{
						model = 0;
					}
				}
				else if (i == 13)
				{
					if (model == 4 || model == 6)
					{
						if (random.NextFloat() > 0.2f)
						{
							model = 0;
						}
					}
					else if (model == 5 && random.NextFloat() < 0.35f)
					{
						model = 3;
					}
				}
				if (disabled)
				{
					model += 1;
				}
			}
			if (formation.Slots[this.TourIndex].Enabled)
			{
				// With textures listed, the key is an entry name from the per-type table or the
				// single table. model - 1 undoes the 1-based shift, and "0" means none.
				outfit.Key = ((type < 0 || model == 0) ? "0" : ((formation.Slots[this.TourIndex].Targets != null) ? formation.Slots[this.TourIndex].Targets[type].Entries[model - 1].Name : formation.Slots[this.TourIndex].Target.Entries[model - 1].Name));
			}
			else
			{
				outfit.Key = model.ToString();
			}
			// Quality is 10 with probability Weight and 100 otherwise. Quality 100, Durability 100
			// and Wear 25 are the defaults that ParseOutfitCode restores on reset and that
			// BuildOutfitString leaves out.
			float quality = (random.NextFloat() >= formation.Weight) ? 1f : 0.1f;
			outfit.Quality = (byte)(quality * 100f);
			outfit.Durability = 100;
			outfit.Wear = 25;
		}
		for (int l = 4; l < 21; l++)
		{
			player.AnimationNames[l] = CPlayerBnk.EmptyValue;
		}
		float firstRoll = random.NextFloat();
		float secondRoll = random.NextFloat();
		float thirdRoll = random.NextFloat();
		float fourthRoll = random.NextFloat();
		player.AnimationNames[0] = TournamentScheduler.AnimationSets[8].PickAnimation(firstRoll, 0);
		// Entries 1 and 2 of table 0 are never picked: a nonzero index is shifted up by 2.
		// Example: 10 entries and a roll of 0.5 give 4, which becomes 6.
		int strike = (int)(secondRoll * (float)(TournamentScheduler.AnimationSets[0].Table.Count() - 2));
		if (strike > 0)
		{
			strike += 2;
		}
		player.AnimationNames[1] = TournamentScheduler.AnimationSets[0].Table.Entries[strike].Name;
		if (player.Talent[31] != 0f)
		{
			player.AnimationNames[2] = TournamentScheduler.AnimationSets[4].PickAnimation(thirdRoll, 1);
		}
		else
		{
			player.AnimationNames[2] = TournamentScheduler.AnimationSets[3].PickAnimation(thirdRoll, 0);
		}
		// Reusing secondRoll ties this override to the strike pick above. Example: Skill[18] = 90
		// and BestRank = 0 give a threshold of 0.5 × min(1, 101) = 0.5.
		if (secondRoll < (player.Skill[18] - 65f) / 50f * Mathf.Min(1f, 101f / (player.BestRank + 1f)))
		{
			player.AnimationNames[1] = "03";
			// The low three bits of the scaled roll give a 1-in-8 sub-choice.
			if (((int)(secondRoll * 256f) & 7) == 0)
			{
				if (player.BestRank > 50)
				{
					player.AnimationNames[1] = "19";
				}
				else
				{
					player.AnimationNames[1] = "04";
				}
			}
		}
		// Talent 32 replaces whatever the earlier steps chose for AnimationNames[1].
		if (player.Talent[32] != 0f)
		{
			player.AnimationNames[1] = TournamentScheduler.AnimationSets[1].PickAnimation(secondRoll, 0);
		}
		player.AnimationNames[3] = TournamentScheduler.AnimationSets[5].PickAnimation(fourthRoll, 0);
		// fourthRoll × 10 mod 1 reuses the roll's later digits as a second roughly uniform value.
		player.AnimationNames[5] = TournamentScheduler.AnimationSets[52].PickAnimation(fourthRoll * 10f % 1f, 0);
		if (((int)(fourthRoll * 256f) & 7) == 7)
		{
			player.AnimationNames[4] = "04";
		}
		float gruntRoll = random.NextFloat();
		float frequencyRoll = random.NextFloat();
		player.Grunt = "0";
		player.GruntFrequency = 0;
		if (this.IsActive)
		{
			// The date term lowers the threshold. When (date - 90) / 15 is 1 or more, the
			// threshold is 0.2, and a gruntRoll of 0.6 picks the entry at (0.4 / 0.8) × count,
			// which is the middle entry.
			float threshold = 0.5f - 0.3f * Mathf.Clamp01((player.BirthAndCareerDates[4] - 90f) / 15f);
			if (gruntRoll >= threshold)
			{
				int index = (int)((gruntRoll - threshold) / (1f - threshold) * (float)CPlayerBnk.PhotoLoaders[this.TourIndex].Count());
				player.Grunt = CPlayerBnk.PhotoLoaders[this.TourIndex].Entries[index].Name;
				threshold = Mathf.Clamp01((player.BirthAndCareerDates[4] - 90f) / 15f);
				// The frequency is truncated to a byte. With the exponent 0.75, a frequencyRoll of
				// 0.5 gives about 0.59 × 4, which becomes 2.
				player.GruntFrequency = (byte)(Mathf.Pow(frequencyRoll, 1.5f - 0.75f * threshold) * 4f);
			}
		}
		else
		{
			float threshold = 0.4f - 0.3f * Mathf.Clamp01((player.BirthAndCareerDates[4] - 90f) / 15f);
			if (gruntRoll >= threshold)
			{
				int index = (int)((gruntRoll - threshold) / (1f - threshold) * (float)CPlayerBnk.PhotoLoaders[this.TourIndex].Count());
				player.Grunt = CPlayerBnk.PhotoLoaders[this.TourIndex].Entries[index].Name;
				threshold = Mathf.Clamp01((player.BirthAndCareerDates[4] - 90f) / 15f);
				player.GruntFrequency = (byte)(Mathf.Pow(frequencyRoll, 2.5f - 1f * threshold) * 4f);
			}
		}
		for (int m = 0; m < player.FaceFeatures.Length; m++)
		{
			player.FaceFeatures[m] = (sbyte)random.NextSpread(100f, 33f, 0f);
		}
		float baseSize = random.NextGaussian(3.5f, 1f, 100f);
		float spread = random.NextGaussian(8f, 3f, 0f);
		// All three head sizes share baseSize. Sizes 0 and 2 also share spread, while size 1 gets
		// only its own smaller draw.
		for (int n = 0; n < 3; n++)
		{
			player.Talent[35 + n] = baseSize + ((n != 1) ? (spread + random.NextGaussian(3f, 1f, 0f)) : random.NextGaussian(1.5f, 0.5f, 0f));
		}
		if (shortcuts != null)
		{
			string text = null;
			int keyIndex = 0;
			// styleKeys is scanned up to its first null entry, and the first key present in styles
			// wins. Both must be non-null whenever shortcuts is set.
			for (; styleKeys[keyIndex] != null; keyIndex++)
			{
				if ((text = styles.GetString(styleKeys[keyIndex], null, true)) != null)
				{
					this.ParseOutfitCode(player, text, shortcuts, true, false);
					break;
				}
			}
			// The fallback style is used only when no key matched. Only its skin, hair and eye
			// entries reach the player.
			if (styleKeys[keyIndex] == null && useFallback && (text = styles.GetString(this.FallbackOutfitNames[0], null, true)) != null)
			{
				this.ParseOutfitCode(player, text, shortcuts, true, true);
			}
		}
	}

	internal void ParseOutfitCode(CPlayerBnk player, string code, IniFile.CSection shortcuts, bool reset = false, bool keepBodyOnly = false)
	{
		float value = 0f;
		// A "name=" prefix, as written by BuildOutfitString, is dropped.
		int equals = code.IndexOf('=');
		if (equals > 0)
		{
			code = code.Substring(equals + 1);
		}
		int i = ConfigStore.SkipSpaces(code, 0);
		int version = 1;
		if (ConfigStore.StartsWithAt(code, "v2", i))
		{
			i += "v2".Length;
			version = 2;
		}
		if (reset)
		{
			// A reset clears face features before parsing, so features the code does not name end
			// up as 0.
			ArrayUtil.Clear<sbyte>(player.FaceFeatures);
		}
		while (i >= 0)
		{
			string text = ConfigStore.NextToken(code, ref i, true, false);
			if (text.Length == 0)
			{
				return;
			}
			// In v2, a ";" token that stands alone is a group separator and is skipped.
			if (!(text == ";") || version < 2)
			{
				if (text.Equals("a", StringComparison.OrdinalIgnoreCase))
				{
					int next = i;
					text = ConfigStore.NextToken(code, ref next, true, false);
					// A ";" right after "a" ends the whole parse.
					if (text == ";")
					{
						i++;
						return;
					}
					// A rejected token is not consumed, because i is not advanced. It is read
					// again as the next token.
					if (text.Length < 2 || (version == 1 && ((text[0] < '0' || text[0] > '9') && text[0] != '.')))
					{
						Debug.LogWarningFormat("Warning: no Strike Anim number after 'a' code (got '{0}')\n", new object[]
						{
							text
						});
						if (text.Length == 0)
						{
							return;
						}
					}
					else
					{
						i = next;
						// The "-" form holds 0-based numbers stored as two-digit 1-based names, so
						// "2-0" becomes "03", "01". The "~" form stores names as written. A token
						// with neither separator changes nothing.
						bool numbered = text.IndexOf('-') >= 0;
						if (numbered || text.IndexOf('~') >= 0)
						{
							string[] names = ConfigStore.Split(text, numbered ? '-' : '~');
							for (int j = 0; j < 21; j++)
							{
								string name = (j < names.Length) ? names[j] : string.Empty;
								if (name.Length > 0)
								{
									if (name[0] == '.')
									{
										player.AnimationNames[j] = CPlayerBnk.EmptyValue;
									}
									else
									{
										player.AnimationNames[j] = (numbered ? (ConfigStore.ParseInt(name, 0) + 1).ToString("D2") : name);
									}
								}
								else if (j >= 4)
								{
									player.AnimationNames[j] = CPlayerBnk.EmptyValue;
								}
								else
								{
									player.AnimationNames[j] = "01";
								}
							}
						}
					}
				}
				else if (text.Equals("Gr", StringComparison.OrdinalIgnoreCase))
				{
					player.Grunt = "0";
					player.GruntFrequency = 0;
					while (i >= 0)
					{
						i = ConfigStore.SkipSpaces(code, i);
						char letter = ConfigStore.CharAt(code, i);
						int next = i;
						if (version >= 2)
						{
							i++;
							if (letter == ';')
							{
								break;
							}
						}
						next++;
						text = ConfigStore.NextToken(code, ref next, false, false);
						if (text.Length < 1)
						{
							i = code.Length;
							break;
						}
						i = next;
						string argument = text;
						if (letter != 'f')
						{
							if (letter != 'n')
							{
								Debug.LogWarningFormat("Warning: '{0}' isn't a recognized code for Grunt config\n", new object[]
								{
									text
								});
							}
							else
							{
								// A one-character grunt name gets a leading "0", so "5" becomes
								// "05".
								player.Grunt = ((argument.Length == 1) ? ("0" + argument) : argument);
							}
						}
						else
						{
							int frequency;
							int.TryParse(argument, out frequency);
							// An unparsable frequency leaves TryParse's 0. Any other value is
							// clamped to 0–4.
							player.GruntFrequency = (byte)Mathf.Clamp(frequency, 0, 4);
						}
					}
				}
				else
				{
					EventList.EventEntry entry;
					// A token longer than three characters whose first three characters are a
					// facial code sets that feature to the number after them. For example, a code
					// followed by 12 sets the feature to 12.
					if (text.Length > 3 && this.FacialEntryByName.TryGetValue(text.Substring(0, 3), out entry))
					{
						int feature;
						int.TryParse(text.Substring(3), out feature);
						player.FaceFeatures[entry.Index] = (sbyte)feature;
					}
					else if (text == "Hs")
					{
						// The head sizes run to the next ';' or the end of the text. With no
						// numbers, all three become 100.
						int end = (i >= 0) ? code.IndexOf(';', i) : -1;
						if (end < 0)
						{
							end = code.Length;
						}
						string sizes = (i >= 0) ? code.Substring(i, end - i).Trim() : string.Empty;
						Vector3 vector = (sizes.Length > 0) ? ConfigStore.ParseVector3(sizes) : new Vector3(100f, 100f, 100f);
						player.Talent[35] = vector.x;
						player.Talent[36] = vector.y;
						player.Talent[37] = vector.z;
						if (i >= 0)
						{
							// Skips past the ";" that ends the sizes.
							i = end + 1;
						}
					}
					else
					{
						if (version == 1 && text == "C")
						{
							text = "Cl";
						}
						IniFile.CEntry centry = shortcuts.FindEntry(text, false);
						if (centry != null)
						{
							int freeSlot = -1;
							int k;
							// Looks for an existing slot with the shortcut's title and remembers
							// the first empty slot. At k == 18 the empty slot is claimed. If there
							// is none, the group is skipped up to its ";", and k reaches 19.
							for (k = 0; k <= 18; k++)
							{
								SOutfitCfg outfit;
								if (k == 18)
								{
									if (freeSlot < 0)
									{
										Debug.LogWarningFormat("Warning: too many Outfit entries (Max = {0}), so can't process '[{1}]{2}'\n", new object[]
										{
											18,
											text,
											centry.Value
										});
										while (i < code.Length)
										{
											if (code[i] == ';')
											{
												i++;
												break;
											}
											i++;
										}
										continue;
									}
									outfit = player.Outfit[freeSlot];
									outfit.Title = centry.Value;
								}
								else
								{
									outfit = player.Outfit[k];
									if (!outfit.Title.Equals(centry.Value, StringComparison.OrdinalIgnoreCase))
									{
										if (freeSlot < 0 && outfit.IsEmpty())
										{
											freeSlot = k;
											continue;
										}
										continue;
									}
								}
								// With keepBodyOnly, values for titles other than Skin, Hair and
								// Eyes are parsed into DefaultOutfit instead of the player's slot.
								if (keepBodyOnly && outfit.Title != "Skin" && outfit.Title != "Hair" && outfit.Title != "Eyes")
								{
									outfit = this.DefaultOutfit;
								}
								if (reset)
								{
									outfit.Grade = 0;
									outfit.Key = "1";
									outfit.Tint = 0;
									outfit.Level = 0;
									outfit.IsSpecial = false;
									outfit.Quality = 100;
									outfit.Durability = 100;
									outfit.Wear = 25;
								}
								while (i >= 0)
								{
									i = ConfigStore.SkipSpaces(code, i);
									char letter = ConfigStore.CharAt(code, i);
									int next = i;
									if (version >= 2)
									{
										i++;
										if (letter == ';')
										{
											break;
										}
									}
									next++;
									text = ConfigStore.NextToken(code, ref next, false, false);
									if (text.Length == 0)
									{
										if (next < 0)
										{
											i = code.Length;
										}
										break;
									}
									// In v1, a token that does not start with a digit or "-" ends
									// the group, because it is the next shortcut.
									if (version == 1 && ((text[0] < '0' || text[0] > '9') && text[0] != '-'))
									{
										break;
									}
									i = next;
									string argument = text;
									FixedMath.TryParseFloat(argument, ref value);
									switch (letter)
									{
									case 'h':
										// Degrees become a 12-bit angle. 90 gives 1024, and the
										// mask wraps so that 450 also gives 1024 and -90 gives
										// 3072.
										outfit.Level = (ushort)((int)(value * 4096f / 360f) & 4095);
										break;
									case 'i':
										outfit.IsSpecial = (value != 0f);
										break;
									case 'p':
										outfit.Grade = (sbyte)Mathf.Max(-1f, value);
										break;
									case 'n':
										outfit.Key = argument;
										break;
									case 'd':
										outfit.Tint = (byte)value;
										break;
									case 's':
										// Fractions are stored as percentages clamped to a byte,
										// so 0.5 becomes 50.
										outfit.Quality = (byte)Mathf.Clamp(100f * value, 0f, 255f);
										break;
									case 'b':
										outfit.Durability = (byte)Mathf.Clamp(100f * value, 0f, 255f);
										break;
									case 'm':
										outfit.Wear = (byte)Mathf.Clamp(100f * value, 0f, 255f);
										break;
									default:
										Debug.LogWarningFormat("Warning: '{0}' isn't a recognized code for Outfit config {1} (with Code = {2})\n", new object[]
										{
											text,
											centry.Value,
											centry.Name
										});
										break;
									}
								}
								break;
							}
							// k reaches 19 only when no slot matched and none was free.
							if (k == 19)
							{
								Debug.LogWarningFormat("Warning: shortcut '{0}' isn't a recognized Outfit entry name\n", new object[]
								{
									text
								});
							}
						}
						else
						{
							Debug.LogWarningFormat("Warning: '{0}' isn't a shortcut for an Outfit entry name\n", new object[]
							{
								text
							});
						}
					}
				}
			}
		}
	}

	internal void BuildOutfitString(CPlayerBnk player)
	{
		IniFile.CSection section = ConfigStore.Config.FindSection("Outfit_Shortcut", false, false);
		// The "=" after the key lets ParseOutfitCode strip the name, and "v2" selects the
		// ";"-separated format.
		string text = ConfigStore.FormatKey(TournamentScheduler.DefaultOutfitKey, 0) + "=\tv2 ";
		for (int i = 0; i < 18; i++)
		{
			SOutfitCfg outfit = player.Outfit[i];
			if (!outfit.IsEmpty())
			{
				IniFile.CEntry centry = section.FirstEntry;
				// Reverse lookup: finds the shortcut whose value equals the slot title.
				while (centry != null && !centry.Value.Equals(outfit.Title, StringComparison.OrdinalIgnoreCase))
				{
					centry = (centry.Next as IniFile.CEntry);
				}
				if (centry != null)
				{
					text += string.Format("{0} ", centry.Name);
					// A nonzero grade writes only "p". The h, i, s, b and m fields are written
					// only when there is no grade and a key is set.
					if (outfit.Grade != 0)
					{
						text += string.Format("p{0:D} ", outfit.Grade);
					}
					else if (outfit.Key != "0")
					{
						if (outfit.Level != 0 && outfit.Quality != 0 && outfit.Durability != 0)
						{
							// Rounds the 12-bit angle back to degrees, so 1024 gives 90.
							text += string.Format("h{0:D} ", Mathf.FloorToInt((float)outfit.Level * 360f / 4096f + 0.5f));
						}
						if (outfit.IsSpecial)
						{
							text += string.Format("i{0:D} ", ConfigStore.BoolToInt(outfit.IsSpecial));
						}
						if (outfit.Quality != 100)
						{
							text += string.Format("s{0:g} ", (float)outfit.Quality / 100f);
						}
						if (outfit.Durability != 100)
						{
							text += string.Format("b{0:g} ", (float)outfit.Durability / 100f);
						}
						if (outfit.Wear != 25)
						{
							text += string.Format("m{0:g} ", (float)outfit.Wear / 100f);
						}
					}
					// "1" and "01" match the key a reset restores, so they are left out.
					if (outfit.Key != "1" && outfit.Key != "01")
					{
						string key = outfit.Key;
						if (key.IndexOf(' ') >= 0)
						{
							key = "\"" + key + "\"";
						}
						text += string.Format("n{0} ", key);
					}
					if (outfit.Tint != 0)
					{
						text += string.Format("d{0:D} ", outfit.Tint);
					}
					text += "; ";
				}
				else
				{
					Debug.LogWarningFormat("Warning: cannot find Outfit shortcut for '{0}'\n", new object[]
					{
						outfit.Title
					});
				}
			}
		}
		int j = 20;
		// Trailing empty animation names are trimmed. j is the last non-empty index, or -1 if all
		// are empty.
		while (j >= 0 && player.AnimationNames[j] == CPlayerBnk.EmptyValue)
		{
			j--;
		}
		bool quoted = false;
		for (int k = 0; k <= j; k++)
		{
			if (player.AnimationNames[k] != CPlayerBnk.EmptyValue && player.AnimationNames[k].IndexOf(' ') >= 0)
			{
				quoted = true;
			}
		}
		if (j >= 0)
		{
			text += "a ";
			if (quoted)
			{
				text += "\"";
			}
			// Writes the "~" form with "." for empty names, which ParseOutfitCode stores as
			// written. Example: "05", "01", empty, "03" gives "a 05~01~.~03 ".
			for (int l = 0; l <= j; l++)
			{
				if (player.AnimationNames[l] == CPlayerBnk.EmptyValue)
				{
					text += string.Format(".{0}", (l >= j) ? ' ' : '~');
				}
				else
				{
					text += string.Format("{0}{1}", player.AnimationNames[l], (l >= j) ? ' ' : '~');
				}
			}
			if (quoted)
			{
				text += "\" ";
			}
		}
		text += "; ";
		text += "Gr ";
		if (player.Grunt != "0")
		{
			string grunt = player.Grunt;
			if (grunt.IndexOf(' ') >= 0)
			{
				grunt = "\"" + grunt + "\"";
			}
			text += string.Format("n{0} ", grunt);
		}
		if (player.GruntFrequency != 0)
		{
			text += string.Format("f{0:D} ", player.GruntFrequency);
		}
		text += "; ";
		int offset = 0;
		for (int m = 0; m < this.FacialSections.Length; m++)
		{
			EventList list = this.FacialSections[m];
			for (int n = 0; n < list.Entries.Length; n++)
			{
				int feature = (int)player.FaceFeatures[offset + n];
				if (feature != 0)
				{
					// Face features are written in FacialSections order, using a running offset
					// into FaceFeatures and skipping zeros, which a reset parse restores.
					text = string.Concat(new object[]
					{
						text,
						list.Entries[n].Code,
						feature,
						" "
					});
				}
			}
			offset += list.Entries.Length;
		}
		text += "; ";
		if (player.Talent[35] != 100f || player.Talent[36] != 100f || player.Talent[37] != 100f)
		{
			// Sizes are truncated to integers. A bare "Hs" makes the parser set all three to 100.
			text += string.Format("Hs {0} {1} {2}", (int)player.Talent[35], (int)player.Talent[36], (int)player.Talent[37]);
		}
		else
		{
			text += "Hs";
		}
		Debug.LogFormat("==> Oufit :\n{0}\n", new object[]
		{
			text
		});
		// The finished code goes to the system clipboard as well as the log.
		GUIUtility.systemCopyBuffer = text;
	}

	internal ulong ParseBitmask(string text)
	{
		if (text.Length == 0)
		{
			return 0UL;
		}
		int pos = 0;
		int rangeStart = -1;
		// A leading "-" starts a range at 0, but range filling begins one past the start, so "-3"
		// sets bits 1 to 3.
		if (text[0] == '-')
		{
			rangeStart = 0;
			pos = 1;
		}
		ulong mask = 0UL;
		do
		{
			// Numbers are separated by "." for single bits and "-" for ranges, and "," ends the
			// mask. "2.5" sets bits 2 and 5, and "2-5" sets bits 2 through 5.
			int bit = ConfigStore.ParseInt(text, pos);
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == '.' || c == '-' || c == ',')
				{
					break;
				}
				pos++;
			}
			if (rangeStart >= 0)
			{
				for (int i = rangeStart + 1; i <= bit; i++)
				{
					mask |= 1UL << i;
				}
				rangeStart = -1;
			}
			else
			{
				mask |= 1UL << bit;
			}
			if (pos >= text.Length || text[pos] == ',')
			{
				return mask;
			}
			if (text[pos] == '-')
			{
				rangeStart = bit;
			}
			pos++;
		}
		while (pos < text.Length && text[pos] != ',');
		// A trailing "-" fills from one past the last number up to bit 52, so "4-" sets bits 4 to
		// 52.
		if (rangeStart != 0)
		{
			for (int j = rangeStart + 1; j <= 52; j++)
			{
				mask |= 1UL << j;
			}
		}
		return mask;
	}

	internal bool ResolveState(ref CodeState state, string path)
	{
		// Low means unresolved. The file lookup runs once, and its result is cached through ref as
		// Medium when the file is found and High when it is not.
		if (state == CodeState.Low)
		{
			state = ((FileUtil.Locate(path) != null) ? CodeState.Medium : CodeState.High);
		}
		return state == CodeState.Medium;
	}

	internal string ResolveIniPath(string path, Climate climate)
	{
		// A file found at the given path is used as is. The result is cached per tour and climate
		// in CodeStates.
		if (this.ResolveState(ref this.CodeStates[this.TourIndex][(int)climate], path))
		{
			return path;
		}
		if (this.FormatByTour[this.TourIndex] == 2)
		{
			return path;
		}
		// Otherwise every "Ini/" is redirected to a format folder. For example, format 1 turns
		// "Ini/X.ini" into "Ini/v1/X.ini".
		return path.Replace("Ini/", string.Format("Ini/v{0}/", this.FormatByTour[this.TourIndex]));
	}
}
