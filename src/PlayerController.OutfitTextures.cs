/*
 * Rebuilds a player's customized outfit textures in two passes. The first pass makes writable
 * RGBA32 copies of each body material's main texture set (diffuse, optional metal/gloss and
 * normal) the first time a texture is seen, using a per-texture ini, and swaps cloned materials
 * onto the bone renderers. The second pass walks that ini's sections and schedules one pooled
 * outfit job per section to composite layer images into the copies' raw pixel buffers, chaining
 * DependOn sections after earlier ones. SlotCache and MaterialLookup persist across calls, keyed
 * by texture and material name, so later calls reuse the copies and skip sections whose values,
 * dependencies and dependents are unchanged. A final pass completes every job, uploads touched
 * textures and disposes the jobs.
 */
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// Returns false only from the early check when nothing needs rebuilding, and true after a full
    /// rebuild and upload. force bypasses that check, and together with isLocked it also lets
    /// BlendShapes sections be prepared during the section walk.
    /// </summary>
    internal bool RebuildOutfitTextures(bool force)
    {
        // ApplyConfigToBank runs before the Bank outfits are compared below, except when the match
        // status equals (MatchState2.EStatus)6 or the demo mode equals (DemoMode)2.
        if (global::MatchState2.ieg != (global::MatchState2.EStatus)6 && global::GameSettings.m_DemoMode != (DemoMode)2)
        {
            this.ApplyConfigToBank();
        }
        if (this.configName != null && !Court.ly())
        {
            // The last three characters of configName are dropped before the lookup, so
            // "Striker_01" (10 characters) becomes "Striker". Names of three characters or fewer
            // are used whole.
            string baseName = (this.configName.Length > 3) ? this.configName.Substring(0, this.configName.Length - 3) : this.configName;
            // Court.IsRanked is then compared with BuiltWhiteOutfit below, so a change of this
            // flag alone is enough to force a rebuild.
            Court.IsRanked = global::ConfigStore.Config.ena(baseName, "WhiteOutfit", false);
        }
        // The early exit needs three things: the flag is unchanged, force is off, and every one of
        // the 18 Bank outfits matches its stored copy.
        if (this.BuiltWhiteOutfit == Court.IsRanked && !force)
        {
            int index;
            // The loop stops at the first differing slot. A difference at slot 5 leaves index at 5
            // and the rebuild goes ahead, while a clean run leaves index at 18 and the method
            // returns false.
            for (index = 0; index < 18; index++)
            {
                if (this.IsOutfitDifferent(this.Bank.Outfit[index], index)) break;
            }
            if (index == 18)
            {
                return false;
            }
        }
        // The flag is stored before any work so that the next call's early test compares against
        // the state built now.
        this.BuiltWhiteOutfit = Court.IsRanked;
        // The ehf call runs before any texture is loaded, and the early return above skips it
        // together with the ehh call made just before returning true.
        global::FileUtil.ehf(TextureBundle, !CGameTe.fn().m_UseBundle);
        // Shoe sharing needs trial mode, a phase other than bjv, and bit value 2 set in CourtSlot.
        // For CourtSlot 3 the partner read later is Court.Players[1], for CourtSlot 2 it is
        // Court.Players[0], and for CourtSlot 1 there is no sharing.
        bool shareShoes = Court.IsTrialMode && Court.Phase != global::MatchPhase.bjv && (this.CourtSlot & 2) != 0;
        // Set once any texture name is met for the first time in this call. At the end of each
        // slot it forces that slot's canvases to be uploaded even when no section scheduled a job.
        bool newTexture = false;
        for (int boneIndex = 0; boneIndex < this.bones.Length; boneIndex++)
        {
            SkinMeshRig.BoneEntry entry = this.bones[boneIndex];
            // Every rebuild restores each bone's base scale and clears inheritsParentScale before
            // materials are handled.
            entry.bone.localScale = entry.baseScale;
            entry.inheritsParentScale = false;
            if (entry.materials != null)
            {
                for (int matIndex = 0; matIndex < entry.materials.Length; matIndex++)
                {
                    Material material = entry.materials[matIndex];
                    // Clones created below are named CustomPrefix plus the original name and are
                    // written back into entry.materials. The ecd test against CustomPrefix here
                    // decides which materials are passed over on this and later rebuilds.
                    if (!global::ConfigStore.ecd(material.name, CustomPrefix, 0))
                    {
                        // The as cast yields null for anything that is not a Texture2D, and such
                        // materials are left untouched.
                        Texture2D texture = material.GetTexture(global::MenuArtSet.TextureMain) as Texture2D;
                        if (!(texture == null))
                        {
                            MaterialEntry slot;
                            string name = texture.name;
                            // SlotCache is keyed by texture name, so materials that share one main
                            // texture also share one MaterialEntry and one set of writable
                            // canvases.
                            if (!this.SlotCache.TryGetValue(name, out slot))
                            {
                                newTexture = true;
                                // The customization ini sits under TexturePrefix, with its name
                                // built by eis from the texture name and ".ini".
                                IniFile ini = new IniFile(TexturePrefix + global::FileUtil.eis(name, ".ini"), false, false);
                                if (ini.bzr.ggs != 0)
                                {
                                    // All canvases use RGBA32 with a mip chain. The diffuse is
                                    // created with linear set to false, and the normal canvas
                                    // further down with linear set to true.
                                    TextureFormat textureFormat = TextureFormat.RGBA32;
                                    // The canvas size comes from Maps Width and Height, with the
                                    // source texture's size passed as the default. The ini can
                                    // therefore declare a canvas of a different size, and the
                                    // source is then not copied in.
                                    slot = new MaterialEntry
                                    {
                                        Diffuse = new Texture2D(ini.enb("Maps", "Width", texture.width, true), 
                                        ini.enb("Maps", "Height", texture.height, true), textureFormat, true, false), 
                                        Settings = ini
                                    };
                                    slot.Diffuse.name = texture.name;
                                    Texture2D metalMap = material.GetTexture(global::MenuArtSet.TextureMetallicGloss) as Texture2D;
                                    // The name is lowercased before the comparison, so
                                    // "MetalDefault" also matches. Such a slot gets HasBase and a
                                    // blank Shadow canvas the size of the main texture, and
                                    // nothing is copied into it.
                                    if (metalMap != null && metalMap.name.ToLowerInvariant() == "metaldefault")
                                    {
                                        slot.HasBase = true;
                                        slot.Shadow = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, true, false);
                                    }
                                    else if (ini.ena("Maps", "Metal", false))
                                    {
                                        // The metal canvas defaults to the existing metal map's
                                        // size, or to the main texture's size when the material
                                        // has none. With no metal map and a 1024x512 main texture,
                                        // the canvas is 1024x512 unless Metal_Width or
                                        // Metal_Height say otherwise.
                                        slot.Shadow = new Texture2D(ini.enb("Maps", "Metal_Width", (metalMap ?? texture).width, true), 
                                        ini.enb("Maps", "Metal_Height", (metalMap ?? texture).height, true), 
                                        TextureFormat.RGBA32, true, false);
                                        // The existing metal map is copied only at an identical
                                        // size, because the whole-texture Graphics.CopyTexture
                                        // overload copies element 0, mip 0 into the same level of
                                        // the destination.
                                        if (metalMap != null && metalMap.width == slot.Shadow.width && metalMap.height == slot.Shadow.height)
                                        {
                                            // RGBA32 and ARGB32 pass silently. Any other format
                                            // only produces a warning, and the copy still runs.
                                            if (metalMap.format != TextureFormat.RGBA32 &&
                                            metalMap.format != TextureFormat.ARGB32)
                                            {
                                                Debug.LogWarningFormat("Warning: Texture '{0}' format is {1} instead of RGBA32\n", 
                                                new object[]
                                                {
                                                    metalMap.name,
                                                    metalMap.format
                                                });
                                            }
                                            Graphics.CopyTexture(metalMap, 0, 0, slot.Shadow, 0, 0);
                                            // Only mip level 0 was copied, so extra mips on the
                                            // source are reported and otherwise ignored.
                                            if (metalMap.mipmapCount > 1)
                                            {
                                                Debug.LogWarningFormat("Warning: Texture '{0}' has {1} mipmaps, but doens't need them\n", 
                                                new object[]
                                                {
                                                    metalMap.name,
                                                    metalMap.mipmapCount
                                                });
                                            }
                                        }
                                    }
                                    bool normalEnabled = ini.ena("Maps", "Normal", false);
                                    // The non-short-circuit | evaluates both flags. A normal
                                    // canvas is considered when the controller is locked or the
                                    // ini's Maps Normal flag is set.
                                    if (this.isLocked | normalEnabled)
                                    {
                                        Texture2D bumpMap = material.GetTexture("_BumpMap") as Texture2D;
                                        // Blend shapes count as present whenever emr finds a
                                        // BlendShapes section in this ini.
                                        bool hasBlendShapes = ini.emr("BlendShapes", false, false) != null;
                                        // | binds tighter than &&, so this reads as: bumpMap
                                        // exists AND (Normal enabled OR blend shapes present). A
                                        // locked controller without either flag gets no normal
                                        // canvas.
                                        if (!(bumpMap == null) && normalEnabled | hasBlendShapes)
                                        {
                                            slot.Normal = new Texture2D
                                            (
                                                ini.enb("Maps", "Normal_Width", bumpMap.width, true),
                                                ini.enb("Maps", "Normal_Height", bumpMap.height, true),
                                                TextureFormat.RGBA32, true, true
                                            );

                                            // When blend shapes exist, the normal canvas is not
                                            // seeded from _BumpMap. The blend job's output later
                                            // serves as the slot's normal buffer instead.
                                            if (!hasBlendShapes && bumpMap.width == slot.Normal.width && bumpMap.height == slot.Normal.height)
                                            {
                                                if (bumpMap.format != slot.Normal.format)
                                                {
                                                    Debug.LogWarningFormat("Warning: Copying normal map from {0} to {1} with different formats ! ({2} => {3})\n" ,
                                                    new object[]
                                                    {
                                                        bumpMap.name,
                                                        slot.Diffuse.name,
                                                        bumpMap.format,
                                                        slot.Normal.format
                                                    });
                                                }
                                                Graphics.CopyTexture(bumpMap, 0, 0, slot.Normal, 0, 0);
                                            }
                                        }
                                    }
                                    // The diffuse canvas is seeded only when its ini-declared size
                                    // equals the source size. With a 512x512 source and Width=1024
                                    // in the ini, the canvas starts blank.
                                    if (texture.width == slot.Diffuse.width && texture.height == slot.Diffuse.height)
                                    {
                                        if (texture.format != slot.Diffuse.format)
                                        {
                                            Debug.LogWarningFormat("Warning: Copying {0} to {1} with different formats ! ({2} => {3})\n", 
                                            new object[]
                                            {
                                                texture.name,
                                                slot.Diffuse.name,
                                                texture.format,
                                                slot.Diffuse.format
                                            });
                                        }
                                        Graphics.CopyTexture(texture, 0, 0, slot.Diffuse, 0, 0);
                                    }
                                }
                                else if (!ini.emw())
                                {
                                    // The warning appears only when emw returns false for the ini.
                                    // In both cases slot stays null.
                                    Debug.LogWarningFormat("Warning: no customization .ini for texture {0} on bone {1}\n", new object[]
                                    {
                                        name,
                                        entry.bone.name
                                    });
                                }
                                // The entry is added even when it is null, so the ini is not
                                // reopened on later calls. Null entries are skipped both here and
                                // in the later passes.
                                this.SlotCache.Add(name, slot);
                            }
                            // With a null slot the original material stays in place, and the
                            // renderer is not touched.
                            if (slot != null)
                            {
                                Material customMaterial;
                                // MaterialLookup is keyed by the original material name, so each
                                // material name gets one clone, which is reused across bones and
                                // later rebuilds.
                                if (!this.MaterialLookup.TryGetValue(material.name, out customMaterial))
                                {
                                    // The clone starts with the source material's properties. Only
                                    // the main texture and, where canvases exist, the metal/gloss
                                    // and _BumpMap textures are replaced.
                                    customMaterial = new Material(material);
                                    this.MaterialLookup.Add(material.name, customMaterial);
                                    customMaterial.name = CustomPrefix + material.name;
                                    customMaterial.SetTexture(global::MenuArtSet.TextureMain, slot.Diffuse);
                                    // Without a Shadow or Normal canvas, the clone keeps the
                                    // original material's metal/gloss or bump texture.
                                    if (slot.Shadow != null)
                                    {
                                        customMaterial.SetTexture(global::MenuArtSet.TextureMetallicGloss, slot.Shadow);
                                    }
                                    if (slot.Normal != null)
                                    {
                                        customMaterial.SetTexture("_BumpMap", slot.Normal);
                                    }
                                }
                                // Unity's Renderer.materials getter returns a copy, so editing
                                // entry.materials alone would not reach the renderer. The whole
                                // array is reassigned after each replacement.
                                entry.materials[matIndex] = customMaterial;
                                Renderer renderer = entry.bone.GetComponent<Renderer>();
                                if (renderer != null)
                                {
                                    renderer.materials = entry.materials;
                                }
                            }
                        }
                    }
                }
            }
        }
        // These alternate colour values start neutral: level 0, quality 1, durability 1, wear 0.
        // They are declared outside the slot loop, so a section whose AlphaOther does not resolve
        // keeps the previous values, with Fallback set false for its job.
        float otherLevel = 0f;
        float otherQuality = 1f;
        float otherDurability = 1f;
        float otherWear = 0f;

        bool otherColored = false;
        // The three configs are reused for every section and reset before each load, so values
        // from one section do not leak into the next.
        SOutfitCfg outfitCfg = new SOutfitCfg();
        SOutfitCfg altOutfit = new SOutfitCfg();
        SOutfitCfg dependOutfit = new SOutfitCfg();
        // jobIndex runs across all slots. Each scheduled section takes the next entry of the
        // OutfitJobs pool, so the pool length bounds the total number of sections scheduled in one
        // call.
        int jobIndex = 0;
        foreach (KeyValuePair<string, MaterialEntry> pair in this.SlotCache)
        {
            MaterialEntry slot = pair.Value;
            if (slot != null)
            {
                // HasShadow starts from the slot's previous IsEnabled before IsEnabled is cleared
                // below. In the final pass HasShadow drives the diffuse upload, HasNormal the
                // metal/gloss (Shadow) upload, and HasMask the normal upload.
                slot.HasShadow = slot.IsEnabled;
                slot.HasNormal = (slot.HasMask = false);
                Texture2D diffuse = slot.Diffuse;
                Texture2D shadow = slot.Shadow;
                Texture2D normal = slot.Normal;
                // The default-metal case gets a blank metal canvas filled only by jobs. Only an
                // ini-declared metal canvas (canLoadMetal) loads per-section Metal layer images.
                bool hasDefaultMetal = slot.HasBase && shadow != null;
                bool canLoadMetal = !slot.HasBase && shadow != null;
                bool hasNormalMap = slot.Normal != null;
                // Records that blend data was prepared for this slot. NormalBlend sections then
                // skip preparing it again, regeneration always applies to sections with a Normal
                // entry, and the final HasMask value counts it.
                bool blendPrepared = false;
                IniFile settings = slot.Settings;
                // emv returns the first section and ggp links to the next one. The as cast ends
                // the walk at the first link that is not a CSection.
                IniFile.CSection section = settings.emv();
                // The slot's raw pixel buffers are captured at most once per slot in this call,
                // and every job of the slot writes into the same buffers.
                bool baseCopied = false;
                bool shadowCopied = false;
                bool normalCopied = false;
                // GlobalScale is clamped to at least 1, so 0 or negative values act as 1. It
                // scales only the section's PosX and PosY: PosX 64 with GlobalScale 2 gives 128,
                // while Desc overrides stay unscaled.
                int globalScale = Mathf.Max(1, settings.enb("Maps", "GlobalScale", 1, true));
                slot.BlendJobs = null;
                slot.OutfitCount = 0;
                // Clearing the job dictionary means DependOn can only find jobs scheduled earlier
                // in this slot during this call.
                slot.OutfitJobs.Clear();
                slot.IsBaseReady = (slot.IsShadowReady = ( slot.IsNormalReady = false ));
                slot.IsEnabled = false;
                for (; section != null; section = section.ggp as IniFile.CSection)
                {
                    // The Maps section only holds canvas settings for the first pass and produces
                    // no job.
                    if (!(section.lu == "Maps"))
                    {
                        if (section.lu == "BlendShapes")
                        {
                            // The non-short-circuit & still needs both a locked controller and
                            // force before BlendShapes data is prepared from this section.
                            if (this.isLocked & force)
                            {
                                slot.BlendJobs = this.PrepareBlend(section, slot);
                                blendPrepared = true;
                            }
                        }
                        else
                        {
                            // AlphaOther names another section whose outfit values become the
                            // job's alternate colour set.
                            string alphaOther = section.elz("AlphaOther", null, true);
                            Color32 otherColor = default(Color32);
                            bool alphaForced = false;
                            bool alphaLeave = false;
                            outfitCfg.Reset();
                            altOutfit.Reset();
                            this.LoadOutfitConfig(section, ref outfitCfg);
                            string skipIf = section.elz("SkipIf", null, true);
                            // The section is dropped when the loaded key equals its SkipIf value,
                            // using an ordinal string comparison.
                            if (skipIf == null || !(outfitCfg.Key == skipIf))
                            {
                                string key = outfitCfg.Key;
                                string otherName;
                                // The alternate set is used only when ResolveConfigValue returns
                                // true. Otherwise alphaOther is cleared, and the job's Fallback
                                // flag is false.
                                if (alphaOther != null && this.ResolveConfigValue(out otherName, ref key, alphaOther, Layer.None, null, null))
                                {
                                    CAssert.Check(otherName.IndexOf('\\') < 0, "");
                                    IniFile.CSection otherSection = settings.emr(otherName, false, false);
                                    // "#Default#" sets neutral alternate values. Unless
                                    // AlphaNeeded is set, the section's alpha is also left alone,
                                    // and alphaForced stops the AlphaLeave key from overriding
                                    // that later.
                                    if (otherName == "#Default#")
                                    {
                                        otherLevel = (otherWear = 0f);
                                        otherQuality = (otherDurability = 1f);
                                        otherColored = false;
                                        if (!section.emb("AlphaNeeded", false))
                                        {
                                            alphaLeave = (alphaForced = true);
                                        }
                                    }
                                    else if (otherSection != null)
                                    {
                                        this.LoadOutfitConfig(otherSection, ref altOutfit);
                                        // Level is divided by 4096 and the others by 100. Level
                                        // 2048 gives 0.5 and Quality 80 gives 0.8, while Level 0
                                        // with Quality and Durability 100 is neutral.
                                        otherLevel = (float)altOutfit.Level / 4096f;
                                        otherQuality = (float)altOutfit.Quality / 100f;
                                        otherDurability = (float)altOutfit.Durability / 100f;
                                        otherWear = (float)altOutfit.Wear / 100f;
                                        // Wear is not part of this test. Only a level, quality or
                                        // durability off neutral, or a special alternate outfit,
                                        // marks the alternate colours as active.
                                        otherColored = ((otherLevel != 0f || otherQuality != 1f || otherDurability != 1f) || altOutfit.IsSpecial);
                                        if (!section.emb("AlphaNeeded", false))
                                        {
                                            alphaLeave = (alphaForced = true);
                                        }
                                        // Metallic goes into red and Smoothness into alpha,
                                        // defaulting to 0 and 1. The Color32 conversion scales by
                                        // 255, so Smoothness 0.2 becomes 51 and 1 becomes 255.
                                        otherColor = new Color(otherSection.eme("Metallic", 0f, true), 0f, 0f, otherSection.eme("Smoothness", 1f, true));
                                    }
                                    else
                                    {
                                        Debug.LogWarningFormat("Warning: can't find AlphaOther Section '{0}' from '{1}' in '{2}'\n", 
                                        new object[]
                                        {
                                            alphaOther,
                                            section.lu,
                                            settings.hai
                                        });
                                        // A missing AlphaOther section is reported and then
                                        // ignored, so the section is built without alternate
                                        // colours.
                                        alphaOther = null;
                                    }
                                }
                                else
                                {
                                    alphaOther = null;
                                }
                                if (shareShoes && section.lu == "Shoes")
                                {
                                    SOutfitCfg partnerOutfit = new SOutfitCfg();
                                    // The partner's values come from the same Shoes section,
                                    // loaded through the partner controller's own
                                    // LoadOutfitConfig.
                                    Court.Players[this.CourtSlot & 1].LoadOutfitConfig(section, ref partnerOutfit);
                                    // When both players' shoes are below 48, this player's
                                    // durability is raised to 192, which becomes a durability
                                    // factor of 1.92 once divided by 100.
                                    if (outfitCfg.Durability < 48 && partnerOutfit.Durability < 48)
                                    {
                                        outfitCfg.Durability = 192;
                                    }
                                    else if (outfitCfg.Key == partnerOutfit.Key && outfitCfg.Grade == partnerOutfit.Grade && outfitCfg.IsSpecial == partnerOutfit.IsSpecial && outfitCfg.Tint == partnerOutfit.Tint && Mathf.Abs(outfitCfg.Quality - partnerOutfit.Quality) < 32 && Mathf.Abs(outfitCfg.Durability - partnerOutfit.Durability) < BlendRate && Mathf.Abs(outfitCfg.Wear - partnerOutfit.Wear) < 32 && Mathf.Abs(outfitCfg.Level - partnerOutfit.Level) < 32 && Mathf.Abs(outfitCfg.Wear - partnerOutfit.Wear) < 32)
                                    {
                                        // This is reached when both shoes match in key, grade,
                                        // IsSpecial and tint, and differ by less than 32 in
                                        // quality, wear and level and by less than BlendRate in
                                        // durability. The outfit is then marked special, which the
                                        // job receives as Invert.
                                        outfitCfg.IsSpecial = true;
                                    }
                                }
                                string dependOn = section.elz("DependOn", null, true);
                                int outfitIndex = -1;
                                // FindOutfitIndex returns a change flag and an index into Outfits.
                                // An index of 0 or more has DropKey called on that outfit before
                                // the job is set up.
                                bool changed = this.FindOutfitIndex(outfitCfg, out outfitIndex, -1);
                                // When blend data is prepared and the section has a Normal entry,
                                // the skip test is bypassed and the section is always regenerated.
                                if (!blendPrepared || section.elz("Normal", null, true) == null)
                                {
                                    // A section is rebuilt when its own values changed, or when
                                    // its resolved AlphaOther outfit differs from the stored one.
                                    bool needed = changed || (alphaOther != null && this.IsOutfitDifferent(altOutfit, -1));
                                    if (!needed)
                                    {
                                        if (dependOn != null)
                                        {
                                            // A DependOn naming a missing section is reported, and
                                            // this section is skipped entirely, job included.
                                            IniFile.CSection dependSection = settings.emr(dependOn, false, false);
                                            if (dependSection == null)
                                            {
                                                Debug.LogWarningFormat("Can't find section '{0}' from 'DependOn' within '{1}->[{2}]", new object[]
                                                {
                                                    dependOn,
                                                    settings.hai,
                                                    section.lu
                                                });
                                                continue;
                                            }
                                            dependOutfit.Reset();
                                            this.LoadOutfitConfig(dependSection, ref dependOutfit);
                                            // A changed dependency, or a dependency with a Normal
                                            // entry while blend data is prepared, forces this
                                            // section to be rebuilt.
                                            if (this.IsOutfitDifferent(dependOutfit, -1) || (blendPrepared && dependSection.elz("Normal", null, true) != null))
                                            {
                                                needed = true;
                                            }
                                        }
                                        if (!needed)
                                        {
                                            // Later sections whose DependOn names this one,
                                            // compared case-insensitively, are also checked. Their
                                            // jobs are scheduled after this one, so one changed
                                            // dependent forces this section to be rebuilt too.
                                            IniFile.CSection nextSection = section.ggp as IniFile.CSection;
                                            while (nextSection != null)
                                            {
                                                string nextDependOn = nextSection.elz("DependOn", null, true);
                                                if (section.lu.Equals(nextDependOn, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    dependOutfit.Reset();
                                                    this.LoadOutfitConfig(nextSection, ref dependOutfit);
                                                    if (this.IsOutfitDifferent(dependOutfit, -1) || (blendPrepared && nextSection.elz("Normal", null, true) != null))
                                                    {
                                                        needed = true;
                                                        break;
                                                    }
                                                }
                                                
                                                nextSection = (nextSection.ggp as IniFile.CSection);
                                            }
                                            // An unneeded section schedules no job and leaves its
                                            // region of the canvas as built by an earlier call.
                                            if (!needed) continue;
                                        }
                                    }
                                }
                                
                                CCustomizeOutfitJobManager dependJob = null;
                                // Jobs are registered under lowercase section names, so DependOn
                                // matches regardless of case. It must name a section already
                                // scheduled earlier in this slot; otherwise a warning is logged
                                // and the job runs without that dependency.
                                if (dependOn != null && !slot.OutfitJobs.TryGetValue(dependOn.ToLowerInvariant(), out dependJob))
                                {
                                    Debug.LogWarningFormat("Warning: can't find '{0}' Job associated with 'DependOn' within '{1}->[{2}]\n", 
                                    new object[]
                                    {
                                        dependOn,
                                        settings.hai,
                                        section.lu
                                    });
                                }
                                if (outfitIndex >= 0)
                                {
                                    this.Outfits[outfitIndex].DropKey();
                                }
                                // IndependantModel 1 turns the model into Tint+1 and 2 into Tint
                                // itself, while any other value keeps the key. Tint 3 gives "4" or
                                // "3" respectively.
                                int independentModel = section.emc("IndependantModel", 0, true);
                                string model = outfitCfg.Key;
                                switch (independentModel)
                                {
                                    case 1:
                                        model = (outfitCfg.Tint + 1).ToString();
                                        break;
                                    case 2:
                                        model = outfitCfg.Tint.ToString();
                                        break;
                                }
                                string modelList = section.elz("Model", null, true);
                                // A per-outfit description ini is looked up as TexturePrefix plus
                                // section name plus key plus ".ini". Its Desc section is read only
                                // when emw reports the file.
                                IniFile descIni = new IniFile(TexturePrefix + section.lu + outfitCfg.Key + ".ini", false, false);
                                IniFile.CSection desc = descIni.emw() ? descIni.emr("Desc", false, false) : null;
                                if (desc != null)
                                {
                                    string descModel = desc.elz("Model", null, true);
                                    if (descModel != null)
                                    {
                                        // Both model lists are joined. Section list "x", Desc
                                        // model "y" and key "5" give "x ; y 5", and without a
                                        // section list the Desc model is used alone.
                                        modelList = ((modelList != null) ? (modelList + " ; " + descModel + " " + outfitCfg.Key) : descModel);
                                    }
                                }
                                string resolved;
                                // model is passed by reference with Layer.Base, the ini and the
                                // section, so the value tested against "0" below may be rewritten
                                // here.
                                this.ResolveConfigValue(out resolved, ref model, modelList, Layer.Base, settings, section);
                                string modelOnly = section.elz("ModelOnly", null, true);
                                string blendshape = section.elz("Blendshape", null, true);
                                if (modelOnly != null)
                                {
                                    // A ModelOnly bone that cannot be found only logs a warning,
                                    // and processing continues. An inactive bone resolves the
                                    // Blendshape list on Layer.Mask and then skips the section.
                                    SkinMeshRig.BoneEntry modelBone = this.FindBone(modelOnly, false);
                                    if (modelBone == null)
                                    {
                                        Debug.LogWarningFormat("Warning: Can't find bone '{0}' in '{1}' for ModelOnly of '{2}'\n", 
                                        new object[]
                                        {
                                            modelOnly,
                                            this.Instance.name,
                                            section
                                        });
                                    }
                                    else if (!modelBone.bone.gameObject.activeSelf)
                                    {
                                        this.ResolveConfigValue(out resolved, ref model, blendshape, Layer.Mask, null, null);
                                        continue;
                                    }
                                }
                                if (blendshape != null)
                                {
                                    // A Blendshape entry is resolved on Layer.Normal against the
                                    // same model reference.
                                    this.ResolveConfigValue(out resolved, ref model, blendshape, Layer.Normal, null, null);
                                }
                                // Outside mode 2, a key or model of "0" hides the section unless
                                // Visible0 is set. In mode 2 a tint of 0 or a model of "0" always
                                // hides it.
                                if (independentModel != 2)
                                {
                                    if ((outfitCfg.Key == "0" || model == "0") && !section.emb("Visible0", false))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (outfitCfg.Tint == 0) continue;
                                    if (model == "0") continue;
                                }

                                // The Desc ini can override the section's IgnoreColoring. When the
                                // final value is set, SetDefaults runs before scaling, so the job
                                // gets the config's default colour values.
                                bool ignoreColoring = section.emb("IgnoreColoring", false);
                                if (desc != null)
                                {
                                    ignoreColoring = desc.emb("IgnoreColoring", ignoreColoring);
                                }
                                if (ignoreColoring)
                                {
                                    outfitCfg.SetDefaults();
                                }
                                // The same scaling as for the alternate set applies: Level/4096,
                                // and Quality, Durability and Wear divided by 100. For example,
                                // Durability 192 becomes 1.92.
                                float level = (float)outfitCfg.Level / 4096f;
                                float quality = (float)outfitCfg.Quality / 100f;
                                float durability = (float)outfitCfg.Durability / 100f;
                                float wear = (float)outfitCfg.Wear / 100f;
                                bool useConfig = section.elz("UseConfig", null, true) != null;
                                // DefaultTexture defaults to "01" when a UseConfig entry exists,
                                // and to an empty string otherwise, which means no fallback image.
                                string defaultTexture = section.elz("DefaultTexture", useConfig ? "01" : string.Empty, true);
                                // model is reset to the key here, so the earlier model resolutions
                                // only affected the visibility tests above.
                                model = outfitCfg.Key;
                                string descTexture = (desc != null) ? desc.elz("Texture", null, true) : null;
                                if (descTexture != null)
                                {
                                    model = descTexture;
                                }
                                else
                                {
                                    string textureList = section.elz("Texture", null, true);
                                    string textureName;
                                    // The key is passed by reference while the section's Texture
                                    // list is resolved. A result of "#None#" skips the section,
                                    // and any other result becomes the image name.
                                    if (textureList != null && this.ResolveConfigValue(out textureName, ref outfitCfg.Key, textureList, Layer.None, null, null))
                                    {
                                        if (textureName == "#None#")
                                        {
                                            continue;
                                        }
                                        model = textureName;
                                    }
                                }
                                // Layer images are named TexturePrefix plus section name plus
                                // model, so section "Shirt" with model "12" loads TexturePrefix +
                                // "Shirt12".
                                string texturePath = TexturePrefix + section.lu + model;
                                Texture2D baseTexture = global::FileUtil.ehd(texturePath, false, false, false, false);
                                // FileUtil.ixv is read right after each ehd call and later handed
                                // to the job as OwnsBase.
                                bool ownsBase = global::FileUtil.ixv;
                                // The fallback order is the model image, then the DefaultTexture
                                // image, then skipping the section with a warning.
                                if (baseTexture == null)
                                {
                                    if (defaultTexture.Length > 0)
                                    {
                                        texturePath = TexturePrefix + section.lu + defaultTexture;
                                        baseTexture = global::FileUtil.ehd(texturePath, false, false, false, false);
                                        ownsBase = global::FileUtil.ixv;
                                        if (baseTexture == null)
                                        {
                                            Debug.LogWarningFormat("Warning: Outfit file '{0}' not found and Default Texture '{1}' not found either\n", 
                                            new object[]
                                            {
                                                model,
                                                texturePath
                                            });
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogWarningFormat("Warning: Outfit file '{0}' not found\n", new object[]
                                        {
                                            texturePath
                                        });
                                        continue;
                                    }
                                }
                                // colored is true when any main value is off neutral or the outfit
                                // is special. The job receives it as SkipEdge.
                                bool colored = level != 0f || quality != 1f || durability != 1f || outfitCfg.IsSpecial;
                                bool ownsMask = false;
                                // The Mask layer is looked up from the same path and sections. Its
                                // ownership flag comes back through ownsMask, and outfitCfg is
                                // passed by reference.
                                Texture2D maskTexture = this.LoadMaskTexture(baseTexture, texturePath, "Mask", ref ownsMask, ref outfitCfg, settings, section, desc);
                                if (!alphaForced)
                                {
                                    // Unless alphaForced is set, the AlphaLeave key decides. Its
                                    // default is the current value, or true whenever a mask image
                                    // was found.
                                    alphaLeave = section.emb("AlphaLeave", alphaLeave || maskTexture != null);
                                }
                                AlphaCopyMode copyMode;
                                // Alpha is left alone when alphaLeave is set. Otherwise Soft is
                                // used when the base format has alpha or a mask exists, and Hard
                                // when neither does. A CopyAlpha integer in the section overrides
                                // the choice.
                                if (alphaLeave)
                                {
                                    copyMode = AlphaCopyMode.None;
                                }
                                else if (global::MenuArtSet.HasAlpha(baseTexture.format) || maskTexture != null)
                                {
                                    copyMode = AlphaCopyMode.Soft;
                                }
                                else
                                {
                                    copyMode = AlphaCopyMode.Hard;
                                }
                                copyMode = (AlphaCopyMode)section.emc("CopyAlpha", (int)copyMode, true);
                                int posX = section.emc("PosX", 0, true) * globalScale;
                                int posY = section.emc("PosY", 0, true) * globalScale;
                                if (desc != null)
                                {
                                    // Desc PosX and PosY replace the scaled section values and
                                    // DeltaX/DeltaY are added. CenterX/CenterY subtract half the
                                    // canvas, so PosX 600 with CenterX on a 1024-wide canvas gives
                                    // 88.
                                    posX = desc.emc("PosX", posX, true);
                                    posY = desc.emc("PosY", posY, true);
                                    posX += desc.emc("DeltaX", 0, true);
                                    posY += desc.emc("DeltaY", 0, true);
                                    if (desc.emb("CenterX", false))
                                    {
                                        posX -= diffuse.width / 2;
                                    }
                                    if (desc.emb("CenterY", false))
                                    {
                                        posY -= diffuse.height / 2;
                                    }
                                }
                                // The copy region is clipped at the canvas's right and bottom
                                // edges. A 512-wide image at posX 600 on a 1024 canvas copies 424
                                // columns, and negative positions are not clipped here.
                                int copyWidth = Mathf.Min(baseTexture.width, diffuse.width - posX);
                                int copyHeight = Mathf.Min(baseTexture.height, diffuse.height - posY);
                                // With copyDirect, the Metal and Normal layer images are copied
                                // straight into the canvases further down. Otherwise they go to
                                // the job, which is why their size is checked against the base
                                // image.
                                bool copyDirect = !alphaLeave || alphaOther != null;
                                bool ownsMetal = false;
                                Texture2D metalTexture = null;
                                // The section's Metallic goes into red and Smoothness into alpha.
                                // Green is forced to 255 in both this colour and the alternate
                                // colour.
                                Color32 metalColor = new Color(section.eme("Metallic", 0f, true), 0f, 0f, 
                                section.eme("Smoothness", 1f, true));
                                byte green = byte.MaxValue;
                                metalColor.g = (otherColor.g = green);
                                // Metal layer images are loaded only for an ini-declared metal
                                // canvas, not for the "metaldefault" blank canvas.
                                if (canLoadMetal)
                                {
                                    metalTexture = this.LoadMaskTexture(baseTexture, texturePath, "Metal", ref ownsMetal, ref outfitCfg, settings, 
                                    section, desc);
                                    if (metalTexture != null)
                                    {
                                        if (metalTexture.format != TextureFormat.RGBA32 && metalTexture.format != TextureFormat.ARGB32)
                                        {
                                            Debug.LogWarningFormat("Metal Texture '{0}' format is {1} instead of RGBA32\n", new object[]
                                            {
                                                global::FileUtil.eit(texturePath, metalTexture.name),
                                                metalTexture.format
                                            });
                                        }
                                        if (!copyDirect)
                                        {
                                            if (metalTexture.width != baseTexture.width || metalTexture.height != baseTexture.height)
                                            {
                                                Debug.LogWarningFormat("Metal Texture '{0}' size ({1}x{2}) doesn't match Base texture '{3}' ({4}x{5})\n", new object[]
                                                {
                                                    global::FileUtil.eit(texturePath, metalTexture.name),
                                                    metalTexture.width,
                                                    metalTexture.height,
                                                    baseTexture.name,
                                                    baseTexture.width,
                                                    baseTexture.height
                                                });
                                            }
                                        }
                                    }
                                }
                                Texture2D normalTexture = null;
                                bool ownsNormal = false;
                                if (hasNormalMap)
                                {
                                    // NormalBlend sections load no Normal layer image. On first
                                    // use in this slot they prepare blend data from the
                                    // BlendShapes section, if one exists.
                                    if (section.emb("NormalBlend", false))
                                    {
                                        if (!blendPrepared)
                                        {
                                            IniFile.CSection blendSection = settings.emr("BlendShapes", false, false);
                                            if (blendSection != null)
                                            {
                                                slot.BlendJobs = this.PrepareBlend(blendSection, slot);
                                            }
                                            blendPrepared = true;
                                        }
                                    }
                                    else
                                    {
                                        normalTexture = this.LoadMaskTexture(baseTexture, texturePath, "Normal", ref ownsNormal, ref outfitCfg, settings, section, desc);
                                        if (normalTexture != null)
                                        {
                                            if (normalTexture.format != TextureFormat.RGBA32 && normalTexture.format != TextureFormat.ARGB32)
                                            {
                                                Debug.LogWarningFormat("Metal Texture '{0}' format is {1} instead of RGBA32\n", new object[]
                                                {
                                                    global::FileUtil.eit(texturePath, normalTexture.name),
                                                    normalTexture.format
                                                });
                                            }
                                            if (!copyDirect)
                                            {
                                                if (normalTexture.width != baseTexture.width || normalTexture.height != baseTexture.height)
                                                {
                                                    Debug.LogWarningFormat("Metal Texture '{0}' size ({1}x{2}) doesn't match Base texture '{3}' ({4}x{5})\n", 
                                                    new object[]
                                                    {
                                                        global::FileUtil.eit(texturePath, normalTexture.name),
                                                        normalTexture.width,
                                                        normalTexture.height,
                                                        baseTexture.name,
                                                        baseTexture.width,
                                                        baseTexture.height
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                                if (jobIndex >= this.OutfitJobs.Length)
                                {
                                    Debug.LogErrorFormat("Too many total outfits (right now doing '{0}') ! Max = {1}\n", new object[]
                                    {
                                        section.lu,
                                        this.OutfitJobs.Length
                                    });
                                }
                                if (slot.OutfitCount >= slot.OutfitJobList.Length)
                                {
                                    Debug.LogErrorFormat("Too many outfits for {0} ! Max = {1}\n", new object[]
                                    {
                                        section.lu,
                                        slot.OutfitJobList.Length
                                    });
                                }
                                CCustomizeOutfitJobManager job;
                                // The job comes from the shared pool at jobIndex and is stored at
                                // the slot's OutfitCount position, and both counters advance.
                                slot.OutfitJobList[slot.OutfitCount++] = (job = this.OutfitJobs[jobIndex++]);
                                // Dictionary.Add throws on a duplicate key, so two sections with
                                // the same lowercase name in one slot make this call throw.
                                slot.OutfitJobs.Add(section.lu.ToLowerInvariant(), job);
                                // The top-down Y from the config is converted to Unity's
                                // bottom-left texture origin. With a 1024-high canvas, posY 100
                                // and copyHeight 200, the new posY is 1024 - 300 = 724.
                                posY = diffuse.height - (posY + copyHeight);
                                // The channel passed to the job is 3 when the mask image is
                                // Alpha8, and 0 for every other mask format or no mask.
                                int maskOffset = (maskTexture != null && maskTexture.format == TextureFormat.Alpha8) ? 3 : 0;
                                // A metal layer, or the default-metal canvas, marks the
                                // metal/gloss canvas for upload in the final pass.
                                if (metalTexture != null | hasDefaultMetal)
                                {
                                    slot.HasNormal = true;
                                }
                                if (normalTexture != null)
                                {
                                    slot.HasMask = true;
                                }
                                // The direct copies use the already flipped posY and copy the
                                // whole layer image into the canvas. ConfigStore.Free then
                                // receives the image together with its ownership flag.
                                if (copyDirect)
                                {
                                    if (metalTexture != null)
                                    {
                                        // shadowCopied and normalCopied turn true once a canvas's
                                        // raw buffer has been captured for this slot, and the
                                        // warning reports a direct copy that comes after that
                                        // capture.
                                        if (shadowCopied)
                                        {
                                            Debug.LogWarningFormat("Warning: Metal Texture already copied to a Pixels32 buffer so the following CopyTexture() won't have any effect (for {0}{1}) !\n", 
                                            new object[]
                                            {
                                                section,
                                                metalTexture.name
                                            });
                                        }
                                        Graphics.CopyTexture(metalTexture, 0, 0, 0, 0, metalTexture.width, metalTexture.height, shadow, 0, 0, posX, posY);
                                        global::ConfigStore.Free(ref metalTexture, ownsMetal);
                                    }
                                    if (normalTexture != null)
                                    {
                                        if (normalCopied)
                                        {
                                            Debug.LogWarningFormat("Warning: Normal Texture already copied to a Pixels32 buffer so the following CopyTexture() won't have any effect (for {0}{1}) !\n", 
                                            new object[]
                                            {
                                                section,
                                                normalTexture.name
                                            });
                                        }
                                        Graphics.CopyTexture(normalTexture, 0, 0, 0, 0, normalTexture.width, normalTexture.height, normal, 0, 0, posX, posY);
                                        global::ConfigStore.Free(ref normalTexture, ownsNormal);
                                    }
                                }
                                // The diffuse buffer is captured for the first section that
                                // reaches this point and is then shared by every later job of the
                                // slot.
                                if (!baseCopied)
                                {
                                    slot.BasePixels = diffuse.GetRawTextureData<Color32>();
                                    slot.IsBaseReady = true;
                                    baseCopied = true;
                                }
                                // | binds tighter than &&, so the metal buffer is captured when a
                                // metal canvas exists and either a metal layer or the
                                // default-metal case applies.
                                if (!shadowCopied && shadow != null && metalTexture != null | hasDefaultMetal)
                                {
                                    slot.ShadowPixels = shadow.GetRawTextureData<Color32>();
                                    slot.IsShadowReady = true;
                                    shadowCopied = true;
                                }
                                if (!normalCopied && normal != null && normalTexture != null)
                                {
                                    // With blend data present, the blend job's output array
                                    // becomes the slot's normal buffer instead of the canvas's own
                                    // raw data.
                                    if (slot.BlendJobs != null)
                                    {
                                        slot.NormalPixels = slot.BlendJobs.Job.Output;
                                    }
                                    else
                                    {
                                        slot.NormalPixels = normal.GetRawTextureData<Color32>();
                                    }
                                    slot.IsNormalReady = true;
                                    normalCopied = true;
                                }
                                // Every job of a slot points at the same output buffers, which is
                                // why dependent sections are chained rather than run side by side.
                                job.Job.BaseOutput = slot.BasePixels;
                                job.Job.ShadowOutput = slot.ShadowPixels;
                                job.Job.NormalOutput = slot.NormalPixels;
                                job.Job.Width = copyWidth;
                                job.Job.Height = copyHeight;
                                job.Job.Channel = maskOffset;
                                job.Job.BlendAlpha = alphaLeave;
                                job.Job.Filter = copyMode;
                                // The four main colour values fill Hue, Saturation, Lightness and
                                // Gamma, and the alternate values fill the Alt fields. Special
                                // flags from both outfits become Invert and IsMirrored.
                                job.Job.Hue = level;
                                job.Job.Saturation = quality;
                                job.Job.Lightness = durability;
                                job.Job.Gamma = wear;
                                job.Job.Invert = outfitCfg.IsSpecial;
                                job.Job.IsMirrored = altOutfit.IsSpecial;
                                job.Job.SkipEdge = colored;
                                job.Job.OffsetX = posX;
                                job.Job.OffsetY = posY;
                                job.Job.ReplaceOutput = hasDefaultMetal;
                                job.Job.Tint = metalColor;
                                job.Job.FallbackColor = otherColor;
                                job.Job.Fallback = (alphaOther != null);
                                job.Job.AltHue = otherLevel;
                                job.Job.AltSaturation = otherQuality;
                                job.Job.AltLightness = otherDurability;
                                job.Job.AltGamma = otherWear;
                                job.Job.SkipAlphaEdge = otherColored;
                                // The byte views of the layer images come from GetRawTextureData,
                                // which in Unity reads the texture's own memory.
                                job.Job.BaseAlpha = baseTexture.GetRawTextureData<byte>();
                                if (maskTexture != null)
                                {
                                    job.Job.ShadowAlpha = maskTexture.GetRawTextureData<byte>();
                                }
                                if (metalTexture != null)
                                {
                                    job.Job.NormalAlpha = metalTexture.GetRawTextureData<byte>();
                                }
                                if (normalTexture != null)
                                {
                                    job.Job.MaskAlpha = normalTexture.GetRawTextureData<byte>();
                                }
                                job.Job.BaseSource.Set(diffuse, 0);
                                job.Job.ShadowSource.Set(shadow, 0);
                                job.Job.NormalSource.Set(normal, 0);
                                // The layer slots are shifted: the Mask image goes to
                                // ShadowTexture, Metal to NormalTexture and Normal to MaskTexture.
                                // The ownership flags below follow the same mapping.
                                job.Job.BaseTexture.Set(baseTexture, job.Job.BaseAlpha, 0);
                                job.Job.ShadowTexture.Set(maskTexture, job.Job.ShadowAlpha, 0);
                                job.Job.NormalTexture.Set(metalTexture, job.Job.NormalAlpha, 0);
                                job.Job.MaskTexture.Set(normalTexture, job.Job.MaskAlpha, 0);
                                job.OwnsBase = ownsBase;
                                job.OwnsShadow = ownsMask;
                                job.OwnsNormal = ownsMetal;
                                job.OwnsMask = ownsNormal;
                                // The job waits on the blend job when blend data exists and the
                                // normal buffer was captured, unless its dependency has a mask
                                // texture. It also waits on the DependOn job when one is found,
                                // otherwise it runs after that job alone, or is scheduled in
                                // parallel.
                                if (slot.BlendJobs != null && normalCopied && (dependJob == null || dependJob.MaskTexture == null))
                                {
                                    if (dependJob != null)
                                    {
                                        NativeArray<JobHandle> handles;
                                        // A two-entry Persistent handle array is allocated and
                                        // stored on the job so that both handles can be combined
                                        // into one dependency.
                                        job.Handles = (handles = new NativeArray<JobHandle>(2, 
                                        Allocator.Persistent, NativeArrayOptions.ClearMemory));
                                        handles[0] = slot.BlendJobs.Handle;
                                        handles[1] = dependJob.Handle;
                                        JobHandle dependOnHandle = JobHandle.CombineDependencies(handles);
                                        job.ScheduleAfter(dependOnHandle);
                                    }
                                    else
                                    {
                                        job.ScheduleAfter(slot.BlendJobs.Handle);
                                    }
                                }
                                else if (dependJob != null)
                                {
                                    job.ScheduleAfter(dependJob.Handle);
                                }
                                else
                                {
                                    job.ScheduleParallel();
                                }
                                // Any scheduled section marks the slot's diffuse canvas for upload
                                // in the final pass.
                                slot.HasShadow = true;
                            }
                        }
                    }
                }
                // A newly seen texture forces uploads of the diffuse, of the metal canvas when one
                // exists, and of the normal canvas when a normal map exists.
                slot.HasShadow |= newTexture;
                slot.HasNormal |= (newTexture && slot.Shadow != null);
                // | binds tighter than &&, so the normal canvas is uploaded when a normal map
                // exists and blend data, a normal layer or a new texture applies.
                slot.HasMask = (hasNormalMap && (blendPrepared || slot.HasMask) | newTexture);

            }
        }
        // Bank outfits are copied into Outfits for all slots after the section walk, which ran its
        // comparisons before this copy.
        for (int index = 0; index < this.Outfits.Length; index++) this.Outfits[index].CopyOutfit(this.Bank.Outfit[index]);
        // LoadTime measures only the completion and upload pass below, because the jobs were
        // scheduled before this point.
        this.LoadTime = global::ConfigStore.Clock.edu();
        foreach (KeyValuePair<string, MaterialEntry> pair in this.SlotCache)
        {
            MaterialEntry entry = pair.Value;
            if (entry != null)
            {
                // Blend data that does not feed the normal canvas is completed and uploaded here
                // with true. When HasMask is set it is uploaded later with false instead.
                if (entry.BlendJobs != null && !entry.HasMask)
                {
                    entry.BlendJobs.Handle.Complete();
                    entry.BlendJobs.Upload(true);
                }
                // Every outfit job of the slot is completed before any of its buffers is read or
                // uploaded.
                for (int index = 0; index < entry.OutfitCount; index++)
                {
                    entry.OutfitJobList[index].Handle.Complete();
                }
                if (entry.HasShadow)
                {
                    entry.HasShadow = false;
                    // A slot that is marked for upload without any job capturing its buffer takes
                    // the buffer from the canvas here.
                    if (!entry.IsBaseReady)
                    {
                        entry.IsBaseReady = true;
                        entry.BasePixels = entry.Diffuse.GetRawTextureData<Color32>();
                    }
                    global::@is.dyn(entry.Diffuse, entry.BasePixels, true, 1.75f, false);
                    if (entry.IsBaseReady)
                    {
                        // LoadRawTextureData writes the buffer back into the texture, and
                        // Apply(false) uploads it without recomputing mip levels.
                        entry.Diffuse.LoadRawTextureData<Color32>(entry.BasePixels);
                    }
                    entry.Diffuse.Apply(false);
                }
                // HasNormal controls the metal/gloss (Shadow) canvas, with the same capture,
                // write-back and upload steps as the diffuse.
                if (entry.HasNormal)
                {
                    if (!entry.IsShadowReady)
                    {
                        entry.IsShadowReady = true;
                        entry.ShadowPixels = entry.Shadow.GetRawTextureData<Color32>();
                    }
                    global::@is.dyn(entry.Shadow, entry.ShadowPixels, true, 1.75f, false);
                    if (entry.IsShadowReady)
                    {
                        entry.Shadow.LoadRawTextureData<Color32>(entry.ShadowPixels);
                    }
                    entry.Shadow.Apply(false);
                }
                // HasMask controls the normal canvas. Blend data uploads it through BlendJobs, and
                // without blend data the raw buffer path is used.
                if (entry.HasMask)
                {
                    if (entry.BlendJobs != null)
                    {
                        entry.BlendJobs.Handle.Complete();
                        entry.BlendJobs.Upload(false);
                    }
                    else
                    {
                        if (!entry.IsNormalReady)
                        {
                            entry.IsNormalReady = true;
                            entry.NormalPixels = entry.Normal.GetRawTextureData<Color32>();
                        }
                        global::@is.dyn(entry.Normal, entry.NormalPixels, true, 1.75f, false);
                        if (entry.IsNormalReady)
                        {
                            entry.Normal.LoadRawTextureData<Color32>(entry.NormalPixels);
                        }
                        entry.Normal.Apply(false);
                    }
                }
                // Jobs are disposed only after their handles were completed and all uploads of the
                // slot are done.
                for (int index = 0; index < entry.OutfitCount; index++)
                {
                    entry.OutfitJobList[index].Dispose();
                }
            }
        }
        // The stored start time is turned into the elapsed time of the completion pass.
        this.LoadTime = global::ConfigStore.Clock.edu() - this.LoadTime;
        global::FileUtil.ehh();
        return true;
    }
}
