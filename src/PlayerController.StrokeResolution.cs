internal partial class PlayerController : SkinMeshRig {
    /// <summary>
    /// Picks one branch from the working mode (3, 1, 2, or any other value) and from cooldown and
    /// combo tests. Every branch sets Action, state.Experience and its own group of state fields.
    /// Shared steps then adjust Accuracy, Power, Form, Speed, Endurance, Precision and Sharpness,
    /// and ApplySolverStep(state) runs last. The returned int is the branch's base result, which
    /// some branches raise with ApplyBoost, ddb or dcm terms. Among controller members, this
    /// method's own body assigns only Action; Cooldown, ActionCost, Profile, Bonus and the rest are
    /// only read.
    /// </summary>
    internal int Calculate(PlayerState state) {
        // factor, offset, low and high are scratch values shared by all branches. Definite
        // assignment makes each branch assign them before it reads them. factor is overwritten
        // many times, so at any point it holds whatever its nearest earlier assignment gave it,
        // not a value that carries across steps.
        Fixed factor, offset, low, high;
        // depth and backDepth are both derived from state.Pos.y here, before any branch runs.
        // state.Pos is not assigned anywhere later in this method, so every later read of them
        // sees the same two values. depth uses dek with 1189 only. backDepth takes ddl with 1189,
        // holds that at or above him through FixedMath.Max, and then applies dek with 611.
        Fixed depth = global::Fixed.dek(global::FixedMath.dbi(state.Pos.y), 1189);
        Fixed backDepth = global::Fixed.dek(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddl(global::FixedMath.dbi(state.Pos.y), 1189)), 611);
        // cooldown is a local copy of Cooldown. The mode switch below may reset it to dda(0) for
        // this call only. Every cooldown test that picks a branch reads this copy, and the
        // Cooldown member keeps its value.
        Fixed cooldown = Cooldown;
        int result = 0;
        // mode starts from ActionCost and selects the top-level branch. Values 3, 1 and 2 each
        // have their own block, and any other value falls to the last else block. Only the
        // IsHandRight adjustment just below can change mode; ActionCost itself is never written
        // here.
        int mode = ActionCost;
        // With IsHandRight, a Scout of blk or blh forces any mode other than 2 to 2. Otherwise a
        // mode of 2 drops to 1 when deg(cooldown * Physics, 0) holds. Each forced change also
        // zeroes the local cooldown, so the cooldown tests inside the new mode's branch see zero.
        // Example: ActionCost 3 with Scout blh gives mode 2 and cooldown dda(0), and the mode 2
        // block then picks its branch from that zero.
        if (IsHandRight) {
            if (state.Scout == AnimId.blk || state.Scout == AnimId.blh) {
                // An existing mode 2 is left as it is, and so is its cooldown, so the mode 2
                // cooldown tests still see the incoming value.
                if (mode != 2) {
                    mode = 2;
                    cooldown = global::Fixed.dda(0);
                }
            } else if (mode == 2 && global::Fixed.deg(cooldown * Physics, 0)) {
                mode = 1;
                cooldown = global::Fixed.dda(0);
            }
        }
        // Runs only when Profile.fem is set and ddc(LockOffset) holds. The block builds one factor
        // and applies it through ddp to both Precision and Agility at its end, so the two fields
        // get the same adjustment here.
        if (Profile.fem && global::Fixed.ddc(LockOffset)) {
            // factor has two sources. When ddx(LockOffset, ReferenceHeight) holds, it comes from
            // AnimOffset, LockOffset and ReferenceHeight and does not depend on mode. Otherwise it
            // starts from ddj(LockOffset, ReferenceHeight) over del(1, ReferenceHeight), and mode
            // then decides how it is finished.
            if (global::Fixed.ddx(LockOffset, ReferenceHeight)) {
                factor = global::Fixed.dem(1, global::Fixed.ddp(global::Fixed.ddo(global::FixedFactory.dey(AnimOffset), LockOffset), ReferenceHeight));
            } else {
                factor = global::Fixed.ddp(global::Fixed.ddj(LockOffset, ReferenceHeight), global::Fixed.del(1, ReferenceHeight));
                // In mode 3 this path also rewrites state.Stamina. The target is chosen by dbw
                // between dey(-10) and dey(70) using the current Stamina, and Stamina moves toward
                // it by dbw with weight factor scaled by dey(85). This happens before the mode 3
                // branches below, which read Stamina, so they see the rewritten value.
                if (mode == 3) {
                    Fixed staminaTarget = global::FixedMath.dbw(global::FixedFactory.dey(-10), global::FixedFactory.dey(70), state.Stamina);
                    state.Stamina = global::FixedMath.dbw(state.Stamina, staminaTarget, global::Fixed.ddo(factor, global::FixedFactory.dey(85)));
                    // The mode 3 path finishes factor with deh(1, factor). Other modes use
                    // ArmAngle scaled by factor. Both results are combined through ddi with the
                    // same dey(125) base.
                    factor = global::Fixed.ddi(global::FixedFactory.dey(125), global::Fixed.deh(1, factor));
                } else {
                    factor = global::Fixed.ddi(global::FixedFactory.dey(125), global::Fixed.ddo(global::FixedFactory.dey(ArmAngle), factor));
                }
            }
            // Applied on both paths of this block. The extra scale comes from ShortRange,
            // HalfRange and Charge. FixedMath.Max holds the inner ddp result at or above him
            // before dem(1, ...) turns it into a multiplier on factor.
            factor = global::Fixed.ddo(factor, global::Fixed.dem(1, global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddp(global::Fixed.ddo(global::FixedFactory.dey(ShortRange), global::Fixed.ddj(global::FixedFactory.dey(HalfRange), Charge)), global::FixedFactory.dey(HalfRange)))));
            // For a Kit of dol, factor is passed through dbw toward dda(1) with weight dey(35)
            // before it reaches Precision and Agility. Other Kit values use factor as built above.
            if (state.Kit == HitKind.dol) {
                factor = global::FixedMath.dbw(factor, global::Fixed.dda(1), global::FixedFactory.dey(35));
            }
            // Precision and Agility take the same factor through ddp, so this block keeps their
            // adjustments in step.
            state.Precision = global::Fixed.ddp(state.Precision, factor);
            state.Agility = global::Fixed.ddp(state.Agility, factor);
        }
        // A second, independent adjustment keyed on state.Ambition.d. Scout picks a base of
        // dey(22) for bjz, dey(18) for blc or dey(14) for any other value, and mode 3 scales that
        // base by dey(115). The result reaches Precision and Agility through ddo. Because this
        // block runs after the Profile.fem block, both adjustments stack when both conditions
        // hold.
        if (global::Fixed.ddc(state.Ambition.d)) {
            if (state.Scout == AnimId.bjz) {
                factor = global::FixedFactory.dey(22);
            } else if (state.Scout == AnimId.blc) {
                factor = global::FixedFactory.dey(18);
            } else {
                factor = global::FixedFactory.dey(14);
            }
            if (mode == 3) {
                factor = global::Fixed.ddo(factor, global::FixedFactory.dey(115));
            }
            // The Ambition.d term is dbi of Ambition.d with dek by BodyRadius, capped at hin by
            // FixedMath.Min, so a large Ambition.d adds no more than hin's worth. The capped term
            // is combined with the Scout base, and del(1, ...) of that becomes the factor.
            factor = global::Fixed.del(1, global::Fixed.ddo(factor, global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.dek(global::FixedMath.dbi(state.Ambition.d), BodyRadius))));
            state.Precision = global::Fixed.ddo(state.Precision, factor);
            state.Agility = global::Fixed.ddo(state.Agility, factor);
        }
        // mode 3 runs the Cost check first, then has three outcomes picked by cooldown * Physics.
        // ded against 0 gives PhaseKind.dor with result 125. def against 0 gives dop with result
        // 175. Any other value gives doq with result 200.
        if (mode == 3) {
            // Runs only when Profile.fem is clear and ddy(Cost, canJump) holds, so it never stacks
            // with the Profile.fem block above. excessCost is ddl(Cost, 1). The three cases split
            // first on ddc(canJump) and then on deg(excessCost, 0).
            if (!Profile.fem && global::Fixed.ddy(Cost, canJump)) {
                Fixed excessCost = global::Fixed.ddl(Cost, 1);
                // When canJump fails ddc, factor and Stamina are built from excessCost without
                // canJump. FixedMath.Max holds the Stamina term at or above dey(-50) before dem(1,
                // ...) turns it into a multiplier.
                if (!global::Fixed.ddc(canJump)) {
                    factor = global::Fixed.ddj(global::FixedFactory.dey(125), global::Fixed.ddo(excessCost, global::FixedFactory.dey(125)));
                    state.Stamina = global::Fixed.ddo(state.Stamina, global::Fixed.dem(1, global::FixedMath.Max(global::FixedFactory.dey(-50), global::Fixed.ddo(global::FixedFactory.dey(HalfRange), excessCost))));
                } else if (global::Fixed.deg(excessCost, 0)) {
                    factor = global::Fixed.dem(1, global::Fixed.ddp(global::Fixed.ddo(global::FixedFactory.dey(AnimOffset), global::Fixed.ddj(canJump, excessCost)), canJump));
                } else {
                    factor = global::Fixed.ddj(global::FixedFactory.dey(125), global::Fixed.ddp(global::Fixed.ddo(excessCost, global::FixedFactory.dey(125)), canJump));
                    state.Stamina = global::Fixed.ddo(state.Stamina, global::Fixed.dem(1, global::FixedMath.Max(global::FixedFactory.dey(-50), global::Fixed.ddp(global::Fixed.ddo(global::FixedFactory.dey(HalfRange), excessCost), canJump))));
                }
                // All three Cost cases hand the same factor to Precision and Agility.
                state.Precision = global::Fixed.ddp(state.Precision, factor);
                state.Agility = global::Fixed.ddp(state.Agility, factor);
            }
            // dor branch. IsRetired is set unless the player has PlayStyle.fvr. Technique and
            // Stamina are rebuilt from the limb offset, and Precision is derived from the rebuilt
            // Stamina. Endurance, Form, Pressure, Speed, Hand and Accuracy are then set in turn.
            if (global::Fixed.ded(cooldown * Physics, 0)) {
                Action = PhaseKind.dor;
                result = 125;
                if (!IsStyle(PlayStyle.fvr)) {
                    state.IsRetired = true;
                }
                // offset comes from GetLimbOffset for SkillKind.fse. Technique and Stamina are
                // each a ddi mix of offset and their incoming value. Precision on the following
                // lines reads the rebuilt Stamina, so these assignments must keep this order.
                offset = GetLimbOffset(SkillKind.fse, false);
                state.Technique = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(75)), global::Fixed.ddo(state.Technique, global::FixedFactory.dey(AnimOffset)));
                state.Stamina = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(HalfRange)), global::Fixed.ddo(state.Stamina, global::FixedFactory.dey(HalfRange)));
                // Precision is recomputed from Vision, offset and the new Stamina, so the earlier
                // adjustments to Precision are discarded here. The adjustments made to Agility by
                // the blocks above still reach Precision through the next line.
                state.Precision = global::FixedMath.dbr(global::Fixed.dda(2), global::Fixed.ddl(global::Fixed.ddp(global::Fixed.ddj(global::Fixed.ddo(global::Fixed.ddi(state.Vision, offset), global::FixedFactory.dey(HalfRange)), state.Stamina), global::FixedFactory.dey(20)), 1));
                state.Precision = global::Fixed.ddo(state.Precision, state.Agility);
                state.Experience = 20;
                // low and high are fixed endpoints, -640 and -1189 scaled by Physics. factor comes
                // from Technique and Precision, capped at dda(2) by FixedMath.Min and mapped with
                // HalfRange, 35 and 55. Endurance takes low weighted by del(1, factor) plus high
                // weighted by factor.
                low = global::Fixed.dda(-640 * Physics);
                high = global::Fixed.dda(-1189 * Physics);
                factor = global::Fixed.ddi(global::Fixed.ddo(global::Fixed.ddo(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), global::Fixed.dda(2)), global::FixedFactory.dey(HalfRange)), global::FixedFactory.dey(35)), global::FixedFactory.dey(55));
                state.Endurance = global::Fixed.ddi(global::Fixed.ddo(low, global::Fixed.del(1, factor)), global::Fixed.ddo(high, factor));
                // Form mixes factor with FrictionDamp and Control with AnimOffset, then applies
                // ddk with 40. Pressure is reset to dda(0) right after, whatever it held on entry.
                state.Form = global::Fixed.ddk(global::Fixed.ddi(global::Fixed.dei(factor, FrictionDamp), global::Fixed.dei(state.Control, AnimOffset)), 40);
                state.Pressure = global::Fixed.dda(0);
                // Speed depends on Kit. dom and dol start from dem(60, ...) and dem(65, ...) with
                // a Stamina term. Only the default case brings in backDepth, so only that Kit sees
                // the depth computed at the top of the method.
                if (state.Kit == HitKind.dom) {
                    state.Speed = global::Fixed.dem(60, global::Fixed.dei(state.Stamina, AnimOffset));
                } else if (state.Kit == HitKind.dol) {
                    state.Speed = global::Fixed.dem(65, global::Fixed.dei(state.Stamina, AnimOffset));
                    // Tempo reads Attributes[AnchorIndex] scaled by hio and mixed with Technique.
                    // AnchorIndex must be a valid index into Attributes, or the indexer throws.
                    state.Tempo = global::Fixed.ddi(global::FixedFactory.dey(86), global::Fixed.ddo(global::Fixed.ddi(state.Technique, global::Fixed.ddo(Attributes[AnchorIndex], global::FixedFactory.hio)), global::FixedFactory.dey(4)));
                } else {
                    state.Speed = global::Fixed.ddi(global::Fixed.dem(70, global::Fixed.dei(state.Stamina, 33)), global::Fixed.ddo(backDepth, global::Fixed.dem(20, global::Fixed.dei(state.Stamina, 5))));
                }
                // Hand becomes dme here. dme, together with dmf from the mode 2 dou branch, is
                // what lets the reach adjustment near the end of the method run.
                state.Hand = DataMode.dme;
                // Accuracy is scaled by BaseSpeed, and then Confidence scaled by Nerve is combined
                // in through ddi.
                state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(BaseSpeed));
                state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddo(state.Confidence, state.Nerve));
            } else if (global::Fixed.def(cooldown * Physics, 0)) {
                Action = PhaseKind.dop;
                result = 175;
                state.IsRetired = true;
                state.Experience = AnimOffset;
                // high uses FixedMath.Min(hiq, Stamina), so a Stamina above hiq adds nothing more
                // here. ddf is applied to the dem result before the Physics scale.
                high = global::Fixed.ddf(global::Fixed.dem(470, global::Fixed.dei(global::FixedMath.Min(global::FixedFactory.hiq, state.Stamina), 200))) * Physics;
                low = global::Fixed.dda(-660 * Physics);
                factor = global::FixedMath.dbk(global::Fixed.ddj(state.Precision, state.Confidence));
                state.Endurance = global::Fixed.ddi(global::Fixed.ddo(low, global::Fixed.del(1, factor)), global::Fixed.ddo(high, factor));
                // Sharpness takes a term built from hin and the same factor that weighted
                // Endurance, scaled by HalfRange.
                state.Sharpness = global::Fixed.ddi(state.Sharpness, global::Fixed.ddo(global::Fixed.ddj(global::FixedFactory.hin, factor), global::FixedFactory.dey(HalfRange)));
                state.Pressure = global::Fixed.dda(0);
                // Kit decides Form, Pressure and Speed. dom sets Form to 20 and picks Speed by
                // whether Scout is ble. dol clears Form, sets Pressure to ShortRange, and scales
                // Confidence and Accuracy. The default case derives Form, Speed and Sharpness and
                // adds ApplyBoost to result.
                if (state.Kit == HitKind.dom) {
                    state.Form = global::Fixed.dda(20);
                    if (state.Scout == AnimId.ble) {
                        state.Speed = global::Fixed.dem(80, global::Fixed.dei(state.Stamina, 60));
                    } else {
                        state.Speed = global::Fixed.dem(90, global::Fixed.dei(state.Stamina, 65));
                    }
                } else if (state.Kit == HitKind.dol) {
                    state.Form = global::Fixed.dda(0);
                    state.Pressure = global::Fixed.dda(ShortRange);
                    state.Speed = global::Fixed.dem(70, global::Fixed.dei(state.Stamina, 20));
                    state.Confidence = global::Fixed.ddo(state.Confidence, global::FixedFactory.dey(90));
                    state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(140));
                } else {
                    // Form is bounded twice. FixedMath.Max keeps it no lower than a term built
                    // from factor and Control. FixedMath.Min keeps it no higher than deh(90,
                    // dey(80)).
                    state.Form = global::FixedMath.Min(global::Fixed.deh(90, global::FixedFactory.dey(80)), global::FixedMath.Max(global::Fixed.ddi(global::Fixed.ddk(global::Fixed.dei(factor, FrictionDamp), FrictionDamp), global::Fixed.dei(state.Control, FrictionDamp)), state.Form));
                    // Speed reads the new Form through ddl with FrictionDamp. FixedMath.Max with
                    // him stops a Form below FrictionDamp from entering as a value under him.
                    state.Speed = global::Fixed.ddi(global::Fixed.dem(90, global::Fixed.ddo(state.Stamina, global::Fixed.del(40, global::Fixed.dek(global::Fixed.deh(5, global::FixedMath.Max(global::Fixed.ddl(state.Form, FrictionDamp), global::FixedFactory.him)), 60)))), global::Fixed.dei(state.Technique, 5));
                    // factor is ddj(Vision, Stamina) bounded by dbj with dey(-20) and dey(20),
                    // then passed through ddp with dey(20). The same construction appears in the
                    // mode 1 default-Kit path.
                    factor = global::Fixed.ddp(global::FixedMath.dbj(global::Fixed.ddj(state.Vision, state.Stamina), global::FixedFactory.dey(-20), global::FixedFactory.dey(20)), global::FixedFactory.dey(20));
                    // When factor passes def against 0, Confidence goes in through ddj and Max
                    // holds the result at or above him. Otherwise Confidence goes in through ddi
                    // and Min holds it at or below him. So Confidence cannot carry factor across
                    // him in either case.
                    factor = (global::Fixed.def(factor, 0) ? global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(factor, state.Confidence)) : global::FixedMath.Min(global::FixedFactory.him, global::Fixed.ddi(factor, state.Confidence)));
                    state.Speed = global::Fixed.ddi(state.Speed, global::Fixed.ddo(factor, global::FixedFactory.dey(400)));
                    // PlayStyle.fsg uses dey(5) as the weight on overshoot, and every other style
                    // uses dfa(AnimOffset). overshoot is held at or above him by Max and feeds
                    // both the Speed multiplier and Sharpness.
                    factor = (IsStyle(PlayStyle.fsg) ? global::FixedFactory.dey(5) : global::FixedFactory.dfa(AnimOffset));
                    Fixed overshoot = global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(state.Accuracy, global::Fixed.ddo(global::FixedFactory.dey(AnimOffset), state.Technique)));
                    state.Speed = global::Fixed.ddo(state.Speed, global::Fixed.del(1, global::Fixed.ddo(factor, global::FixedMath.dbs(overshoot))));
                    state.Sharpness = global::Fixed.ddi(state.Sharpness, global::Fixed.ddo(overshoot, global::FixedFactory.dey(20)));
                    // This factor is recomputed from Pos.y with 1439 and 611 instead of reusing
                    // depth or backDepth, which were built with 1189.
                    factor = global::Fixed.dek(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddl(global::FixedMath.dbi(state.Pos.y), 1439)), 611);
                    state.Speed = global::Fixed.ddi(state.Speed, global::Fixed.ddo(global::Fixed.deh(BlendMedium, state.Vision), factor));
                    // In the dop branch, ApplyBoost adds to result only for the default Kit.
                    result += ApplyBoost(state);
                }
                // These steps run for every Kit in dop. Speed is scaled through del(1, ...) of
                // dbs(Confidence) by dey(5), and Precision by dey(80).
                state.Speed = global::Fixed.ddo(state.Speed, global::Fixed.del(1, global::Fixed.ddo(global::FixedMath.dbs(state.Confidence), global::FixedFactory.dey(5))));
                state.Precision = global::Fixed.ddo(state.Precision, global::FixedFactory.dey(80));
                // dol skips the Balance step. factor is ddp(Balance, dey(20)), and def against 0
                // picks between dem(2, dek(factor, 5)) and a dem/dej/del chain with dek by 3
                // before factor scales Accuracy.
                if (state.Kit != HitKind.dol) {
                    factor = global::Fixed.ddp(state.Balance, global::FixedFactory.dey(20));
                    if (global::Fixed.def(factor, 0)) {
                        factor = global::Fixed.dem(2, global::Fixed.dek(factor, 5));
                    } else {
                        factor = global::Fixed.dem(1, global::Fixed.dej(1, global::Fixed.del(1, global::Fixed.dek(factor, 3))));
                    }
                    state.Accuracy = global::Fixed.ddo(state.Accuracy, factor);
                }
                // Accuracy ends with a Confidence term, dbn of ddk(Confidence, 1) with ddl by 1,
                // scaled by Nerve and combined through ddi.
                state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddo(global::Fixed.ddl(global::FixedMath.dbn(global::Fixed.ddk(state.Confidence, 1)), 1), state.Nerve));
            } else {
                Action = PhaseKind.doq;
                result = 200;
                state.IsRetired = true;
                state.Experience = 20;
                low = global::Fixed.dda(-640 * Physics);
                // factor mixes dey(40) and dey(55) with dbk of Pos.y measured through del with
                // 1439 and dek by 799. That factor selects high between dew(640) and dew(1189) by
                // dbw before the ddf and Physics scaling.
                factor = global::Fixed.ddi(global::FixedFactory.dey(40), global::Fixed.ddo(global::FixedFactory.dey(55), global::FixedMath.dbk(global::Fixed.dek(global::Fixed.del(1439, global::FixedMath.dbi(state.Pos.y)), 799))));
                high = global::Fixed.ddf(global::FixedMath.dbw(global::FixedFactory.dew(640), global::FixedFactory.dew(1189), factor)) * Physics;
                // The first switch sets the Endurance weight. dol and dom share a Precision
                // formula based on ShortRange. Every other Kit uses Confidence, Accuracy and Nerve
                // held at or above him, scaled by a Precision term capped at hin.
                switch (state.Kit) {
                default:
                    factor = global::Fixed.ddo(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(global::Fixed.ddj(global::FixedFactory.dey(40), global::Fixed.ddo(global::FixedFactory.dey(BlendMedium), state.Confidence)), global::Fixed.ddp(global::Fixed.ddo(global::FixedFactory.dey(ShortRange), state.Accuracy), state.Nerve))), global::Fixed.ddi(global::Fixed.ddo(global::FixedMath.Min(global::FixedFactory.hin, global::FixedMath.dbs(global::Fixed.ddm(state.Precision, 1))), global::FixedFactory.dey(34)), global::FixedFactory.dey(66)));
                    break;
                case HitKind.dol:
                case HitKind.dom:
                    factor = global::Fixed.ddi(global::Fixed.ddo(global::FixedMath.Min(global::FixedFactory.hin, global::FixedMath.dbs(state.Precision)), global::FixedFactory.dey(20)), global::FixedFactory.dey(ShortRange));
                    break;
                }
                // The weight then takes a Technique-and-dbs(Precision) term capped at dda(2), and
                // a Precision term scaled by dey(20) for any non-default Kit or dey(ShortRange)
                // for default(HitKind). default(HitKind) is the enum's zero value, which is not
                // necessarily one of its named members.
                factor = global::Fixed.ddo(factor, global::Fixed.ddi(global::FixedFactory.dey(FrictionDamp), global::Fixed.ddo(global::FixedMath.Min(global::Fixed.ddi(state.Technique, global::FixedMath.dbs(state.Precision)), global::Fixed.dda(2)), global::FixedFactory.dey(85))));
                factor = global::Fixed.ddi(factor, global::Fixed.ddo(global::FixedMath.Min(global::FixedFactory.hin, global::FixedMath.dbs(state.Precision)), (state.Kit != default(HitKind)) ? global::FixedFactory.dey(20) : global::FixedFactory.dey(ShortRange)));
                state.Endurance = global::FixedMath.dbw(low, high, factor);
                state.Pressure = global::Fixed.dda(0);
                // The second switch sets Form, Speed and Kit-specific extras. dol also moves
                // Endurance through ddl by 100 * Physics, and scales Confidence by 90 and Accuracy
                // by 120.
                switch (state.Kit) {
                case HitKind.dom:
                    state.Form = global::Fixed.dda(20);
                    if (state.Scout == AnimId.ble) {
                        state.Speed = global::Fixed.dem(90, global::Fixed.dei(state.Stamina, 60));
                    } else {
                        state.Speed = global::Fixed.dem(100, global::Fixed.dei(state.Stamina, 65));
                    }
                    break;
                case HitKind.dol:
                    state.Form = global::Fixed.dda(0);
                    state.Pressure = global::Fixed.dda(ShortRange);
                    state.Speed = global::Fixed.dem(80, global::Fixed.dei(state.Stamina, 35));
                    state.Endurance = global::Fixed.ddl(state.Endurance, 100 * Physics);
                    state.Confidence = global::Fixed.ddo(state.Confidence, global::FixedFactory.dey(90));
                    state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(120));
                    break;
                // Default Kit. Endurance first takes a backDepth term and a Control-over-Range
                // term, both scaled by Physics, before the style split chooses Speed and the
                // result increment.
                default: {
                    state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.deh(100, backDepth) * Physics);
                    state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.ddp(global::Fixed.deh(HalfRange, state.Control), state.Range) * Physics);
                    // With PlayStyle.fsg, IsRetired is cleared again and Speed comes from Reflex,
                    // Courage, Stamina and Control. FixedMath.Max then sets a floor from Stamina
                    // and Control. result gains ddb of dei(ddl(Speed, 90), 2), held at or above
                    // him.
                    if (IsStyle(PlayStyle.fsg)) {
                        state.IsRetired = false;
                        state.Form = global::Fixed.ddk(global::Fixed.dei(state.Control, 20), FrictionDamp);
                        state.Speed = global::Fixed.ddj(global::Fixed.ddk(global::Fixed.ddi(global::Fixed.ddo(global::Fixed.dei(global::FixedMath.dbr(global::Fixed.ddp(global::FixedMath.Min(state.Reflex, global::Fixed.dem(HalfRange, global::Fixed.dei(state.Courage, ShortRange))), global::Fixed.dem(44, global::Fixed.dei(state.Courage, ShortRange))), global::FixedFactory.dey(65)), ArmAngle), global::Fixed.ddi(global::FixedFactory.dey(60), global::Fixed.ddo(state.Courage, global::FixedFactory.dey(40)))), global::Fixed.dei(state.Stamina, AnimOffset)), 75), global::Fixed.dei(state.Control, 5));
                        state.Speed = global::FixedMath.Max(state.Speed, global::Fixed.dem(90, global::Fixed.ddo(state.Stamina, global::Fixed.del(35, global::Fixed.deh(5, state.Control)))));
                        result += global::Fixed.ddb(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.dei(global::Fixed.ddl(state.Speed, 90), 2)));
                    } else {
                        // Other styles pick a range for rangeSpeed from Scout: bjz gives 35 to 46,
                        // blc gives 37 to 44, bla gives 39 to 49, and any other value gives 42 to
                        // 60. The factor built below selects rangeSpeed between these two values
                        // through dbw. Example: Scout blc passes dda(37) and dda(44) as the dbw
                        // endpoints.
                        int minRange, maxRange;
                        if (state.Scout == AnimId.bjz) {
                            minRange = 35;
                            maxRange = 46;
                        } else if (state.Scout == AnimId.blc) {
                            minRange = 37;
                            maxRange = 44;
                        } else if (state.Scout == AnimId.bla) {
                            minRange = 39;
                            maxRange = 49;
                        } else {
                            minRange = 42;
                            maxRange = 60;
                        }
                        // factor starts from Standing.d. Only a value passing def against 0 is
                        // scaled by del(2, GetLimbSet(LimbSet.fty, false)). The value is then
                        // bounded by dbj between him and hiq, passed to del with 1, combined with
                        // Cooldown2 over AnimOffset, and capped at hin.
                        factor = state.Standing.d;
                        if (global::Fixed.def(factor, 0)) {
                            factor = global::Fixed.ddo(factor, global::Fixed.del(2, GetLimbSet(LimbSet.fty, false)));
                        }
                        factor = global::Fixed.del(1, global::FixedMath.dbj(global::Fixed.ddo(global::Fixed.ddl(global::FixedMath.dbi(factor), 60), global::FixedFactory.dfa(5)), global::FixedFactory.him, global::FixedFactory.hiq));
                        factor = global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddp(global::Fixed.ddo(factor, Cooldown2), global::FixedFactory.dey(AnimOffset)));
                        Fixed rangeSpeed = global::FixedMath.dbw(global::Fixed.dda(minRange), global::Fixed.dda(maxRange), factor);
                        // The same factor selects Timing between dey(66) and hin, and also weights
                        // the Stamina part of Form.
                        state.Timing = global::FixedMath.dbw(global::FixedFactory.dey(66), global::FixedFactory.hin, factor);
                        state.Form = global::Fixed.ddi(global::Fixed.ddk(global::Fixed.ddo(state.Control, global::Fixed.ddl(state.Range, ArmAngle)), BlendMedium), global::Fixed.ddo(global::Fixed.deh(FrictionDamp, state.Stamina), factor));
                        // Speed uses Strength, rangeSpeed and Control scaled by maxRange. result
                        // then gains dcm of a Stamina term that is held at or above him by Max.
                        state.Speed = global::Fixed.dem(100, global::Fixed.ddo(state.Strength, global::Fixed.ddj(rangeSpeed, global::Fixed.dek(global::Fixed.dei(global::Fixed.dei(state.Control, maxRange), ShortRange), 60))));
                        result += global::FixedMath.Max(global::FixedFactory.him, global::Fixed.dei(global::Fixed.ddl(global::Fixed.ddk(global::Fixed.dei(state.Stamina, HalfRange), 110), 70), 2)).dcm();
                    }
                    // Only a Speed passing def against 90 is trimmed. factor comes from Balance
                    // with one of two mappings, and accuracyExcess comes from Accuracy, HalfRange,
                    // AnimOffset and Technique. Max with him keeps accuracyExcess no lower than
                    // him before dbs applies.
                    if (global::Fixed.def(state.Speed, 90)) {
                        factor = global::Fixed.ddp(state.Balance, global::FixedFactory.dey(20));
                        if (global::Fixed.def(factor, 0)) {
                            factor = global::Fixed.dem(1, global::Fixed.dek(factor, 5));
                        } else {
                            factor = global::Fixed.dej(1, global::Fixed.del(1, factor));
                        }
                        Fixed accuracyExcess = global::Fixed.ddj(global::Fixed.ddj(global::Fixed.ddo(state.Accuracy, factor), global::FixedFactory.dey(HalfRange)), global::Fixed.ddo(global::FixedFactory.dey(AnimOffset), state.Technique));
                        state.Speed = global::Fixed.ddj(state.Speed, global::Fixed.ddo(global::Fixed.ddo(global::Fixed.ddl(state.Speed, 90), global::FixedMath.dbs(global::FixedMath.Max(global::FixedFactory.him, accuracyExcess))), global::FixedFactory.dey(12)));
                    }
                    // In doq, ApplyBoost adds to result for every default-Kit shot, whichever
                    // style path ran.
                    result += ApplyBoost(state);
                    // factor starts at 120, and ApplyDamping with Bonus and Strength scales it
                    // only when Bonus passes ddc. The result turns ddl(Speed, 80) into the value
                    // that Precision then passes through ddp with.
                    factor = global::Fixed.dda(120);
                    if (global::Fixed.ddc(Bonus)) {
                        factor = global::Fixed.ddo(factor, ApplyDamping(global::Fixed.del(1, Bonus), state.Strength));
                    }
                    factor = global::Fixed.dem(1, global::Fixed.ddp(global::Fixed.ddl(state.Speed, 80), factor));
                    state.Precision = global::Fixed.ddp(state.Precision, factor);
                    // When Precision passes ddw against dey(75), it is remapped through dbn and
                    // del(1, ...). Otherwise it keeps the ddp result.
                    if (global::Fixed.ddw(state.Precision, global::FixedFactory.dey(75))) {
                        state.Precision = global::Fixed.del(1, global::Fixed.ddp(global::FixedFactory.dey(AnimOffset), global::FixedMath.dbn(global::Fixed.ddp(state.Precision, global::FixedFactory.dey(75)))));
                    }
                    break;
                }
                }
                // Every Kit except dol takes the Confidence-based Speed scaling and the BaseSpeed
                // Accuracy scaling. After that, every Kit gets the Confidence-and-Nerve Accuracy
                // term.
                if (state.Kit != HitKind.dol) {
                    state.Speed = global::Fixed.ddo(state.Speed, global::Fixed.del(1, global::Fixed.ddo(global::FixedMath.dbs(state.Confidence), global::FixedFactory.dey(5))));
                    state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(BaseSpeed));
                }
                state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddo(state.Confidence, state.Nerve));
            }
        } else if (mode == 1) {
            // mode 1 has two outcomes. def on cooldown * Physics against 0 gives PhaseKind.don
            // with result 125 and Experience ShortRange. Anything else gives be or doo with result
            // 100.
            if (global::Fixed.def(cooldown * Physics, 0)) {
                Action = PhaseKind.don;
                result = 125;
                state.Experience = ShortRange;
                // high comes from Control and Stamina, and low is -665 scaled by Physics. The
                // weight adds a Stamina term only for default(HitKind), because any other Kit uses
                // him. dbj then bounds the weight between him and hin.
                high = global::Fixed.ddf(global::Fixed.ddi(global::Fixed.del(440, global::Fixed.dei(state.Control, HalfRange)), global::Fixed.dei(state.Stamina, 100))) * Physics;
                low = global::Fixed.dda(-665 * Physics);
                factor = ((state.Kit != default(HitKind)) ? global::FixedFactory.him : global::Fixed.ddo(global::FixedMath.dbn(global::Fixed.del(1, state.Stamina)), global::FixedFactory.dey(AnimOffset)));
                factor = global::FixedMath.dbj(global::Fixed.ddi(global::Fixed.ddj(state.Precision, state.Confidence), factor), global::FixedFactory.him, global::FixedFactory.hin);
                state.Endurance = global::FixedMath.dbw(low, high, factor);
                // Endurance is further moved through ddj by an Accuracy-over-Nerve term, bounded
                // by dbj between him and dda(2) and scaled by 75 * Physics.
                state.Endurance = global::Fixed.ddj(state.Endurance, global::Fixed.deh(75, global::FixedMath.dbj(global::Fixed.ddj(global::Fixed.ddp(state.Accuracy, state.Nerve), global::FixedFactory.dey(HalfRange)), global::FixedFactory.him, global::Fixed.dda(2))) * Physics);
                state.Pressure = global::Fixed.dda(0);
                // Form is bounded by dbj. The incoming Form is the lower argument, and the upper
                // is dbw from 20 to Range weighted by Strength. A term built from factor and
                // Control is the value being bounded.
                state.Form = global::FixedMath.dbj(global::Fixed.ddi(global::Fixed.ddk(global::Fixed.ddo(factor, global::Fixed.dem(BlendMedium, global::Fixed.dei(state.Control, FrictionDamp))), AnimOffset), global::Fixed.dei(state.Control, 20)), state.Form, global::FixedMath.dbw(global::Fixed.dda(20), state.Range, state.Strength));
                // dom picks Speed by whether Scout is ble, with 75 for ble or 80 otherwise, and
                // leaves the Form set above.
                if (state.Kit == HitKind.dom) {
                    if (state.Scout == AnimId.ble) {
                        state.Speed = global::Fixed.dem(75, global::Fixed.dei(state.Stamina, 35));
                    } else {
                        state.Speed = global::Fixed.dem(80, global::Fixed.dei(state.Stamina, 35));
                    }
                } else if (state.Kit == HitKind.dol) {
                    // dol clears Form and sets Pressure to BlendMedium, where the other dol cases
                    // in this method use ShortRange. It then adjusts Accuracy twice and scales
                    // Precision by 80.
                    state.Form = global::Fixed.dda(0);
                    state.Pressure = global::Fixed.dda(BlendMedium);
                    state.Speed = global::Fixed.dem(65, global::Fixed.dei(state.Stamina, 20));
                    state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(140));
                    state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddo(global::Fixed.ddo(state.Confidence, state.Nerve), global::FixedFactory.dey(125)));
                    state.Precision = global::Fixed.ddo(state.Precision, global::FixedFactory.dey(80));
                } else {
                    // The default Kit reuses the Vision-and-Stamina factor from the dop branch. It
                    // builds Speed from Stamina, Technique, factor, Tactics and Control, then adds
                    // a Pos.y term built with 1439 and 611.
                    factor = global::Fixed.ddp(global::FixedMath.dbj(global::Fixed.ddj(state.Vision, state.Stamina), global::FixedFactory.dey(-20), global::FixedFactory.dey(20)), global::FixedFactory.dey(20));
                    factor = (global::Fixed.def(factor, 0) ? global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(factor, state.Confidence)) : global::FixedMath.Min(global::FixedFactory.him, global::Fixed.ddi(factor, state.Confidence)));
                    state.Speed = global::Fixed.ddi(global::Fixed.ddi(global::Fixed.ddi(global::Fixed.dem(80, global::Fixed.dei(state.Stamina, 14)), global::Fixed.dei(state.Technique, 16)), global::Fixed.dei(factor, 5)), global::Fixed.ddo(state.Tactics, global::FixedFactory.dey(MaxSpeed)));
                    state.Speed = global::Fixed.ddj(state.Speed, global::Fixed.dei(global::Fixed.ddo(state.Control, global::FixedMath.dbj(global::Fixed.ddi(state.Stamina, factor), global::FixedFactory.him, global::Fixed.dda(2))), 4));
                    factor = global::Fixed.dek(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddl(global::FixedMath.dbi(state.Pos.y), 1439)), 611);
                    state.Speed = global::Fixed.ddi(state.Speed, global::Fixed.ddo(global::Fixed.deh(ShortRange, state.Vision), factor));
                    state.Speed = global::Fixed.ddo(state.Speed, global::Fixed.del(1, global::Fixed.ddo(global::FixedMath.dbs(state.Confidence), global::FixedFactory.dey(5))));
                    state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddo(global::Fixed.ddo(state.Confidence, state.Nerve), global::FixedFactory.dey(HalfRange)));
                }
            } else {
                // be or doo is chosen by ddc on the local cooldown, which the IsHandRight switch
                // may have zeroed. Experience becomes 2.
                Action = ((!global::Fixed.ddc(cooldown)) ? PhaseKind.be : PhaseKind.doo);
                result = 100;
                state.Experience = 2;
                // Pressure is kept only when ComboDone is set and ComboState is esm. In every
                // other case it is reset before the flat test below reads it.
                if (!ComboDone || ComboState != BounceType.esm) {
                    state.Pressure = global::Fixed.dda(0);
                }
                // flat is set only when both Pressure and Form fail ddc. It later changes the
                // height weight for default(HitKind), adds ShortRange to factor up to hin for any
                // Kit other than dom and dol, and makes that default case take recoil as Form.
                bool flat = false;
                // recoil is computed from Control before Form changes. It weights the Technique
                // blend and, when flat, becomes Form.
                Fixed recoil = ComputeRecoil(state.Control);
                if (!global::Fixed.ddc(state.Pressure)) {
                    // With no Pressure, styles fvr and fvy scale Form by 140 and 130, and a Form
                    // that fails ddc marks the shot flat. With Pressure, both Form and Pressure
                    // are capped by FixedMath.Min.
                    if (!global::Fixed.ddc(state.Form)) {
                        flat = true;
                    } else if (IsStyle(PlayStyle.fvr)) {
                        state.Form = global::Fixed.ddo(state.Form, global::FixedFactory.dey(140));
                    } else if (IsStyle(PlayStyle.fvy)) {
                        state.Form = global::Fixed.ddo(state.Form, global::FixedFactory.dey(130));
                    }
                } else {
                    state.Form = global::FixedMath.Min(state.Form, global::Fixed.deh(90, global::FixedFactory.dey(40)));
                    state.Pressure = global::FixedMath.Min(state.Pressure, global::Fixed.deh(HalfRange, global::FixedFactory.dey(60)));
                }
                low = global::Fixed.dda(-640 * Physics);
                // spread starts at dey(65) and factor at dey(AnimOffset). For a flat
                // default(HitKind) shot, factor takes ShortRange through ddi and spread takes it
                // through ddj. spread then weights a Pos.y term measured through del with 1489 and
                // dek by 699.
                Fixed spread = global::FixedFactory.dey(65);
                factor = global::FixedFactory.dey(AnimOffset);
                if (flat && state.Kit == default(HitKind)) {
                    factor = global::Fixed.ddi(factor, global::FixedFactory.dey(ShortRange));
                    spread = global::Fixed.ddj(spread, global::FixedFactory.dey(ShortRange));
                }
                factor = global::Fixed.ddi(factor, global::Fixed.ddo(spread, global::FixedMath.dbk(global::Fixed.dek(global::Fixed.del(1489, global::FixedMath.dbi(state.Pos.y)), 699))));
                // high is dbw between dew(640) and dew(1189) by that factor, then ddf and Physics
                // are applied. low stays at -640 * Physics.
                high = global::Fixed.ddf(global::FixedMath.dbw(global::FixedFactory.dew(640), global::FixedFactory.dew(1189), factor)) * Physics;
                // The first switch sets a baseline weight. dol and dom use Precision with
                // ShortRange, and every other Kit uses Confidence, Accuracy and Nerve held at or
                // above him.
                switch (state.Kit) {
                default:
                    factor = global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(global::Fixed.ddj(global::FixedFactory.dey(40), global::Fixed.ddo(global::FixedFactory.dey(BlendMedium), state.Confidence)), global::Fixed.ddp(global::Fixed.ddo(global::FixedFactory.dey(ShortRange), state.Accuracy), state.Nerve)));
                    break;
                case HitKind.dol:
                case HitKind.dom:
                    factor = global::Fixed.ddi(global::Fixed.ddo(global::FixedMath.Min(global::FixedFactory.hin, global::FixedMath.dbs(state.Precision)), global::FixedFactory.dey(20)), global::FixedFactory.dey(ShortRange));
                    break;
                }
                // staminaPenalty is him for any non-default Kit. Only default(HitKind) uses a
                // Stamina term.
                Fixed staminaPenalty = ((state.Kit != default(HitKind)) ? global::FixedFactory.him : global::Fixed.ddo(global::FixedMath.dbn(global::Fixed.del(1, state.Stamina)), global::FixedFactory.dey(HalfRange)));
                // When Technique passes ddw against Strength, dbw moves it toward Strength. The
                // weight is dbk of Form less recoil over 90 less recoil.
                if (global::Fixed.ddw(state.Technique, state.Strength)) {
                    state.Technique = global::FixedMath.dbw(state.Technique, state.Strength, global::FixedMath.dbk(global::Fixed.ddp(global::Fixed.ddj(state.Form, recoil), global::Fixed.del(90, recoil))));
                }
                // factor combines Technique, dbs(Precision) and staminaPenalty, capped at dda(2),
                // with the baseline weight. The Technique read here is the value possibly
                // rewritten just above.
                factor = global::Fixed.ddo(global::FixedMath.Min(global::Fixed.ddj(global::Fixed.ddi(state.Technique, global::FixedMath.dbs(state.Precision)), staminaPenalty), global::Fixed.dda(2)), factor);
                // Any Kit other than dom and dol adds ShortRange only when flat, capped at hin.
                // dom and dol add a Precision term. When Ranking.d also passes ddx against
                // CCourt.CourtAlleyOffset, they add a further term from Ranking.d, Confidence,
                // Agility, Technique and Precision, and the sum is capped at dey(75).
                switch (state.Kit) {
                default:
                    if (flat) {
                        factor = global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddi(factor, global::FixedFactory.dey(ShortRange)));
                    }
                    break;
                case HitKind.dom:
                case HitKind.dol: {
                    factor = global::Fixed.ddi(factor, global::Fixed.ddo(global::FixedMath.Min(global::FixedFactory.hin, global::FixedMath.dbs(state.Precision)), global::FixedFactory.dey(20)));
                    if (global::Fixed.ddx(state.Ranking.d, CCourt.CourtAlleyOffset)) {
                        factor = global::Fixed.ddi(factor, global::Fixed.ddo(global::Fixed.ddo(global::Fixed.ddo(global::Fixed.ddo(global::FixedMath.dbw(global::FixedFactory.hin, global::FixedFactory.him, global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddm(global::Fixed.ddj(global::Fixed.ddp(state.Ranking.d, CCourt.CourtAlleyOffset), global::FixedFactory.dey(HalfRange)), 1))), global::FixedFactory.dey(AnimOffset)), global::FixedMath.Max(global::FixedFactory.him, global::Fixed.del(1, global::Fixed.ddo(state.Confidence, global::FixedFactory.dey(HalfRange))))), global::FixedMath.dbj(global::Fixed.ddm(state.Agility, 1), global::FixedFactory.dey(AnimOffset), global::FixedFactory.hin)), global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddp(global::Fixed.ddi(state.Technique, state.Precision), global::FixedFactory.dey(160)))));
                        factor = global::FixedMath.Min(factor, global::FixedFactory.dey(75));
                    }
                    break;
                }
                }
                state.Endurance = global::FixedMath.dbw(low, high, factor);
                // The third switch sets Speed and Form. dol also sets Tempo to 125, moves
                // Endurance through ddl by HalfRange * Physics, and adds a Confidence-and-Nerve
                // Accuracy term.
                switch (state.Kit) {
                case HitKind.dom:
                    if (state.Scout == AnimId.ble) {
                        state.Speed = global::Fixed.dem(80, global::Fixed.dei(state.Stamina, 40));
                    } else {
                        state.Speed = global::Fixed.dem(90, global::Fixed.dei(state.Stamina, 40));
                    }
                    state.Form = global::FixedMath.Min(state.Form, global::Fixed.deh(90, global::FixedFactory.dey(HalfRange)));
                    break;
                case HitKind.dol:
                    state.Form = global::Fixed.dda(0);
                    state.Pressure = global::Fixed.dda(ShortRange);
                    state.Speed = global::Fixed.dem(70, global::Fixed.dei(state.Stamina, AnimOffset));
                    state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddo(global::Fixed.ddo(state.Confidence, global::Fixed.ddn(global::Fixed.ddk(state.Nerve, 1), 1)), global::FixedFactory.dey(HalfRange)));
                    state.Tempo = global::FixedFactory.dey(125);
                    state.Endurance = global::Fixed.ddl(state.Endurance, HalfRange * Physics);
                    break;
                // Default Kit. Form goes through fatigue, Confidence, Reserve, wall and Standing
                // adjustments in that order, and its FixedMath.Min caps can only keep or lower it.
                // Speed is built afterwards from the adjusted Form.
                default: {
                    if (flat) {
                        state.Form = recoil;
                    }
                    // Fatigue applies when Stamina passes ddx against dey(20). Form is held at or
                    // above him by Max, then scaled by Range over Range less fatigue.
                    if (global::Fixed.ddx(state.Stamina, global::FixedFactory.dey(20))) {
                        Fixed fatigue = global::Fixed.ddp(global::Fixed.deh(20, global::Fixed.ddj(global::FixedFactory.dey(20), state.Stamina)), global::FixedFactory.dey(20));
                        state.Form = global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(state.Form, fatigue));
                        state.Form = global::Fixed.ddo(state.Form, global::Fixed.ddp(state.Range, global::Fixed.ddj(state.Range, fatigue)));
                    }
                    // With Confidence passing ddc, Form is capped at Range scaled by del(1, ...)
                    // of a Confidence term measured against deh(70, SweetSpotScale) and capped at
                    // hin.
                    if (global::Fixed.ddc(state.Confidence)) {
                        factor = global::Fixed.del(1, global::Fixed.ddo(global::FixedFactory.dey(40), global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddp(state.Confidence, global::Fixed.deh(70, state.SweetSpotScale)))));
                        state.Form = global::FixedMath.Min(state.Form, global::Fixed.ddo(state.Range, factor));
                    }
                    // Only a Pressure passing ddc adds to Endurance here. The added term uses both
                    // Pressure and Form, each mapped through ddn, dek and HalfRange, scaled by 200
                    // and Physics.
                    if (global::Fixed.ddc(state.Pressure)) {
                        state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.ddo(global::Fixed.deh(200, global::Fixed.ddi(global::Fixed.dek(global::Fixed.ddn(state.Pressure, 1), HalfRange), global::FixedFactory.dey(HalfRange))), global::Fixed.ddi(global::Fixed.dek(global::Fixed.ddn(state.Form, 1), 90), global::FixedFactory.dey(HalfRange))) * Physics);
                    }
                    // Reserve.x and Reserve.y enter through dbi, are measured against 225 and 9,
                    // and are mapped by dbk into a del(1, ...) multiplier on Form.
                    state.Form = global::Fixed.ddo(state.Form, global::Fixed.del(1, global::Fixed.ddo(global::FixedFactory.dey(40), global::FixedMath.dbk(global::Fixed.ddo(global::Fixed.ddj(global::Fixed.ddi(global::FixedMath.dbi(state.Reserve.x), global::FixedMath.dbi(state.Reserve.y)), global::FixedFactory.dey(225)), global::FixedFactory.dey(9))))));
                    // GetWallLimit(5) gives a threshold for Ranking.d. When Ranking.d passes ddw
                    // against it, a weight from Ranking.d, wallLimit and HeadingLimit, capped at
                    // hin, selects a factor between hin and FrictionDamp. Form is then capped at
                    // Range scaled by that factor.
                    Fixed wallLimit = GetWallLimit(5);
                    if (global::Fixed.ddw(state.Ranking.d, wallLimit)) {
                        factor = global::FixedMath.dbw(global::FixedFactory.hin, global::FixedFactory.dey(FrictionDamp), global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddp(global::Fixed.deh(2, global::Fixed.ddj(state.Ranking.d, wallLimit)), global::Fixed.ddj(HeadingLimit, wallLimit))));
                        state.Form = global::FixedMath.Min(state.Form, global::Fixed.ddo(state.Range, factor));
                    }
                    // A Standing.d passing def against 0 caps Form by dbw between Range and a
                    // smaller Range-and-Control value. The weight is Standing.d scaled by dfa(7)
                    // and capped at hin.
                    if (global::Fixed.def(state.Standing.d, 0)) {
                        factor = global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddo(state.Standing.d, global::FixedFactory.dfa(7)));
                        Fixed standingCap = global::FixedMath.dbw(state.Range, global::Fixed.ddi(global::Fixed.dek(state.Range, 2), global::Fixed.dei(state.Control, BlendMedium)), factor);
                        state.Form = global::FixedMath.Min(state.Form, standingCap);
                    }
                    // ApplyStanceBias works on the local copies form and pressure, so state.Form
                    // and state.Pressure are not changed by it. The result increment just below
                    // still reads state.Form, while adjustedForm starts from the biased form and
                    // drives Endurance and formRatio.
                    Fixed form = state.Form;
                    Fixed pressure = state.Pressure;
                    ApplyStanceBias(ref pressure, ref form, state.Inventory);
                    Fixed adjustedForm = form;
                    result += global::Fixed.ddb(global::Fixed.ddp(global::Fixed.deh(HalfRange, state.Form), state.Range));
                    // The style scaling of adjustedForm applies only when state.Pressure fails
                    // ddc: fvr uses AnimOffset and fvy uses 40.
                    if (!global::Fixed.ddc(state.Pressure)) {
                        if (IsStyle(PlayStyle.fvr)) {
                            adjustedForm = global::Fixed.ddo(adjustedForm, global::FixedFactory.dey(AnimOffset));
                        } else if (IsStyle(PlayStyle.fvy)) {
                            adjustedForm = global::Fixed.ddo(adjustedForm, global::FixedFactory.dey(40));
                        }
                    }
                    state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.ddp(global::Fixed.deh(HalfRange * Physics, adjustedForm), state.Range));
                    // factor is FixedMath.Min of a term from Endurance with 1154 and a term from
                    // Control with 65. Endurance then goes through ddj with that factor scaled by
                    // Physics and by a Recovery term capped at hin.
                    factor = global::FixedMath.Min(global::Fixed.del(1154, global::FixedMath.dbi(state.Endurance)), global::Fixed.del(65, global::Fixed.dei(state.Control, 20)));
                    state.Endurance = global::Fixed.ddj(state.Endurance, global::Fixed.ddo(factor * Physics, global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.dek(global::Fixed.ddj(state.Recovery, global::FixedFactory.dey(AnimOffset)), 2))));
                    // formRatio compares adjustedForm and Range, each measured from FrictionDamp.
                    // It selects the Speed base between 87 and 85 and the Stamina weight between
                    // 35 and 33.
                    Fixed formRatio = global::FixedMath.dbk(global::Fixed.ddp(global::Fixed.ddl(adjustedForm, FrictionDamp), global::Fixed.ddl(state.Range, FrictionDamp)));
                    state.Speed = global::Fixed.ddi(global::FixedMath.dbw(global::Fixed.dda(87), global::Fixed.dda(85), formRatio), global::Fixed.ddo(state.Stamina, global::FixedMath.dbw(global::Fixed.dda(35), global::Fixed.dda(33), formRatio)));
                    // The next two steps scale Speed by an Accuracy-and-Confidence term held at or
                    // above him and weighted dfa(21), then add Tactics and a Control term through
                    // ddi.
                    state.Speed = global::Fixed.ddo(state.Speed, global::Fixed.del(1, global::Fixed.ddo(global::FixedMath.dbs(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddl(global::Fixed.ddi(state.Accuracy, global::Fixed.dei(state.Confidence, ShortRange)), 1))), global::FixedFactory.dfa(21))));
                    state.Speed = global::Fixed.ddi(state.Speed, global::Fixed.ddi(global::Fixed.dei(state.Tactics, 5), global::Fixed.ddo(global::Fixed.del(1, state.Control), global::FixedFactory.dey(200))));
                    // rankingLimit is 80 scaled by Scale2. Only a Ranking.d passing ddx against it
                    // scales Speed, by dbw between hin and dey(85). The weight comes from
                    // Ranking.d, Scale2 and Precision and is capped at hin.
                    Fixed rankingLimit = global::Fixed.deh(80, Scale2);
                    if (global::Fixed.ddx(state.Ranking.d, rankingLimit)) {
                        factor = global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddp(global::Fixed.ddj(rankingLimit, state.Ranking.d), global::Fixed.deh(HalfRange, Scale2)));
                        factor = global::Fixed.ddo(factor, global::Fixed.dem(1, global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddp(global::Fixed.ddj(global::FixedFactory.dey(75), state.Precision), global::FixedFactory.dey(HalfRange)))));
                        state.Speed = global::Fixed.ddo(state.Speed, global::FixedMath.dbw(global::FixedFactory.hin, global::FixedFactory.dey(85), global::FixedMath.Min(global::FixedFactory.hin, factor)));
                    }
                    // The Standing.d and GetLimbSet(fty) handling matches the doq non-fsg path,
                    // but here the result caps Range through ArmAngle and 12. Form is then capped
                    // using the new Range and a Stamina weight capped at hin.
                    factor = state.Standing.d;
                    if (global::Fixed.def(factor, 0)) {
                        factor = global::Fixed.ddo(factor, global::Fixed.del(2, GetLimbSet(LimbSet.fty, false)));
                    }
                    factor = global::FixedMath.dbk(global::Fixed.ddo(global::Fixed.ddl(global::FixedMath.dbi(factor), ArmAngle), global::FixedFactory.dfa(4)));
                    state.Range = global::FixedMath.Min(global::Fixed.del(90, global::Fixed.dei(factor, 12)), state.Range);
                    state.Form = global::FixedMath.Min(state.Form, global::FixedMath.dbw(global::Fixed.ddi(global::Fixed.dek(state.Range, 3), global::Fixed.dei(state.Control, ShortRange)), state.Range, global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.dei(state.Stamina, 3))));
                    // IsHandRight scales the final Form by dey(66), after all caps, so a
                    // right-hand shot can end below the caps.
                    if (IsHandRight) {
                        state.Form = global::Fixed.ddo(state.Form, global::FixedFactory.dey(66));
                    }
                    break;
                }
                }
            }
        } else if (mode == 2) {
            // mode 2 clears Focus and has four outcomes. ded on cooldown gives dou with result
            // 125. def gives dos with result 175. A finished combo in state esr gives dot with a
            // Pressure-based result. Anything else gives dot with the result rules of the last
            // branch.
            state.Focus = global::Fixed.dda(0);
            // dou follows the mode 3 dor branch up to Endurance and then differs. Form is built
            // from BlendMedium instead of FrictionDamp and Control, fvr applies a further ddk with
            // BlendMedium, and IsRetired is left untouched.
            if (global::Fixed.ded(cooldown * Physics, 0)) {
                result = 125;
                Action = PhaseKind.dou;
                offset = GetLimbOffset(SkillKind.fse, false);
                state.Technique = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(75)), global::Fixed.ddo(state.Technique, global::FixedFactory.dey(AnimOffset)));
                // Stamina is rebuilt from offset and from the incoming Stamina.
                // This matches the similar block at the start of the first mode 3 branch.
                state.Stamina = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(HalfRange)), global::Fixed.ddo(state.Stamina, global::FixedFactory.dey(HalfRange)));
                state.Precision = global::FixedMath.dbr(global::Fixed.dda(2), global::Fixed.ddl(global::Fixed.ddp(global::Fixed.ddj(global::Fixed.ddo(global::Fixed.ddi(state.Vision, offset), global::FixedFactory.dey(HalfRange)), state.Stamina), global::FixedFactory.dey(20)), 1));
                state.Precision = global::Fixed.ddo(state.Precision, state.Agility);
                state.Experience = 20;
                low = global::Fixed.dda(-640 * Physics);
                high = global::Fixed.dda(-1189 * Physics);
                factor = global::Fixed.ddi(global::Fixed.ddo(global::Fixed.ddo(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), global::Fixed.dda(2)), global::FixedFactory.dey(HalfRange)), global::FixedFactory.dey(35)), global::FixedFactory.dey(55));
                state.Endurance = global::Fixed.ddi(global::Fixed.ddo(low, global::Fixed.del(1, factor)), global::Fixed.ddo(high, factor));
                state.Form = global::Fixed.ddk(global::Fixed.dei(factor, BlendMedium), BlendMedium);
                state.Pressure = global::Fixed.dda(0);
                if (IsStyle(PlayStyle.fvr)) {
                    state.Form = global::Fixed.ddk(state.Form, BlendMedium);
                }
                // Speed depends on Kit: dom uses 55, dol uses 60 and also adds Accuracy and Tempo
                // terms, and the default case adds backDepth scaled by BlendMedium.
                switch (state.Kit) {
                case HitKind.dom:
                    state.Speed = global::Fixed.dem(55, global::Fixed.dei(state.Stamina, AnimOffset));
                    break;
                case HitKind.dol:
                    state.Speed = global::Fixed.dem(60, global::Fixed.dei(state.Stamina, AnimOffset));
                    state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddn(global::Fixed.ddo(state.Confidence, state.Nerve), 1));
                    state.Tempo = global::Fixed.ddi(global::FixedFactory.dey(86), global::Fixed.ddo(global::Fixed.ddi(state.Technique, global::Fixed.ddo(Attributes[AnchorIndex], global::FixedFactory.hio)), global::FixedFactory.dey(3)));
                    break;
                default:
                    state.Speed = global::Fixed.ddi(global::Fixed.dem(67, global::Fixed.dei(state.Stamina, 20)), global::Fixed.dei(backDepth, BlendMedium));
                    break;
                }
                // dmf, like dme, lets the reach adjustment near the end run. Accuracy is then
                // scaled by dey(66).
                state.Hand = DataMode.dmf;
                state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(66));
            } else if (global::Fixed.def(cooldown * Physics, 0)) {
                // dos builds offset from Attributes[12] scaled by hio, mixing in
                // Attributes[AnchorIndex] for any Kit other than default(HitKind). Precision is
                // computed from offset before ClampAcceleration(ref offset) may change it.
                // Technique, high and the final Accuracy term use offset after that call, so the
                // order matters.
                Action = PhaseKind.dos;
                result = 175;
                state.Experience = AnimOffset;
                offset = global::Fixed.ddo(Attributes[12], global::FixedFactory.hio);
                if (state.Kit != default(HitKind)) {
                    offset = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(75)), global::Fixed.ddo(global::Fixed.ddo(Attributes[AnchorIndex], global::FixedFactory.hio), global::FixedFactory.dey(AnimOffset)));
                }
                state.Precision = global::Fixed.ddi(global::Fixed.ddo(global::Fixed.ddn(global::FixedMath.dbr(global::Fixed.dda(2), global::Fixed.ddm(offset, 1)), 2), global::FixedFactory.dey(75)), global::Fixed.ddo(global::FixedMath.Min(state.Vision, global::Fixed.dda(2)), global::FixedFactory.dey(AnimOffset)));
                ClampAcceleration(ref offset);
                state.Technique = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(75)), global::Fixed.ddo(state.Technique, global::FixedFactory.dey(AnimOffset)));
                state.Precision = global::Fixed.ddo(state.Precision, global::Fixed.ddn(state.Agility, 1));
                // Only a depth passing ddw against dey(110) scales Precision, by dbn of depth less
                // dey(ShortRange).
                if (global::Fixed.ddw(depth, global::FixedFactory.dey(110))) {
                    state.Precision = global::Fixed.ddp(state.Precision, global::FixedMath.dbn(global::Fixed.ddj(depth, global::FixedFactory.dey(ShortRange))));
                }
                state.Form = global::Fixed.dda(0);
                // Pressure, high and factor all reuse the Technique-plus-Precision value capped at
                // dda(2). Form is cleared just before.
                state.Pressure = global::Fixed.ddk(global::Fixed.dei(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), global::Fixed.dda(2)), 20), 20);
                high = global::Fixed.ddf(global::Fixed.del(235, global::Fixed.ddo(global::Fixed.dei(offset, ArmAngle), global::FixedMath.Min(global::FixedFactory.hin, depth)))) * Physics;
                low = global::Fixed.dda(-510 * Physics);
                factor = global::Fixed.ddn(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), global::Fixed.dda(2)), 1);
                state.Endurance = global::Fixed.ddi(global::Fixed.ddo(low, global::Fixed.del(1, factor)), global::Fixed.ddo(high, factor));
                // Only a depth passing ded against 1 adds to Endurance. ReferenceWidth picks
                // between a term from depth alone and one that mixes ReferenceWidth weighted 8
                // with depth weighted 7, scaled by 100 and Physics.
                if (global::Fixed.ded(depth, 1)) {
                    if (global::Fixed.ddw(depth, ReferenceWidth)) {
                        state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.dei(global::Fixed.del(1, depth), 100) * Physics);
                    } else {
                        state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.dei(global::Fixed.ddi(global::Fixed.del(1, global::Fixed.dei(ReferenceWidth, 8)), global::Fixed.dei(depth, 7)), 100) * Physics);
                    }
                }
                // Tempo is dey(90) for dom and dol. The default case resets it to dey(83) and also
                // scales Confidence and adds a Standing.d and Ranking.d term to Accuracy, held at
                // or above him.
                state.Tempo = global::FixedFactory.dey(90);
                switch (state.Kit) {
                case HitKind.dom:
                    state.Precision = global::Fixed.ddn(state.Precision, 2);
                    break;
                case HitKind.dol:
                    state.Confidence = global::Fixed.ddm(state.Confidence, 2);
                    break;
                default:
                    state.Tempo = global::FixedFactory.dey(83);
                    state.Confidence = global::Fixed.ddo(state.Confidence, global::FixedFactory.dey(125));
                    state.Accuracy = global::Fixed.ddi(state.Accuracy, global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddo(global::Fixed.ddj(global::Fixed.ddo(state.Standing.d, global::FixedFactory.hio), global::FixedMath.Max(global::FixedFactory.dey(35), global::Fixed.dei(global::Fixed.ddo(global::Fixed.del(70, state.Ranking.d), global::FixedFactory.hio), ShortRange))), global::FixedFactory.dey(75))));
                    break;
                }
                // Speed reads depth and the same factor that weighted Endurance. Accuracy then
                // goes through ddm and takes a Confidence-and-Nerve term.
                state.Speed = global::Fixed.ddi(global::Fixed.dem(FrictionDamp, global::Fixed.dei(depth, BlendMedium)), global::Fixed.dei(global::Fixed.del(1, factor), ShortRange));
                state.Accuracy = global::Fixed.ddm(state.Accuracy, 1);
                state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddo(global::Fixed.ddo(state.Confidence, state.Nerve), global::FixedFactory.dey(75)));
                // A last Accuracy term uses Reserve, offset and depth, held at or above him. When
                // it passes def against 1, it goes through dbs before being added.
                factor = global::Fixed.ddn(global::Fixed.ddo(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(global::Fixed.ddi(global::FixedMath.dbi(state.Reserve.x), global::FixedMath.dbi(state.Reserve.y)), global::Fixed.ddo(offset, global::FixedFactory.dey(BaseSpeed)))), global::Fixed.ddk(depth, 1)), 1);
                if (global::Fixed.def(factor, 1)) {
                    factor = global::FixedMath.dbs(factor);
                }
                state.Accuracy = global::Fixed.ddi(state.Accuracy, factor);
                // dmd does not enable the reach adjustment near the end, which tests only dme and
                // dmf.
                state.Hand = DataMode.dmd;
            } else if (ComboDone && ComboState == BounceType.esr) {
                result = 90 + global::Fixed.ddb(global::Fixed.dek(global::Fixed.deh(HalfRange, state.Pressure), HalfRange));
                Action = PhaseKind.dot;
                offset = GetLimbOffset(SkillKind.fse, false);
                state.Technique = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(75)), global::Fixed.ddo(state.Technique, global::FixedFactory.dey(AnimOffset)));
                state.Stamina = global::Fixed.ddi(global::Fixed.ddo(offset, global::FixedFactory.dey(HalfRange)), global::Fixed.ddo(state.Stamina, global::FixedFactory.dey(HalfRange)));
                state.Precision = global::FixedMath.dbr(global::Fixed.dda(2), global::Fixed.ddl(global::Fixed.ddp(global::Fixed.ddj(global::Fixed.ddo(global::Fixed.ddi(state.Vision, offset), global::FixedFactory.dey(HalfRange)), state.Stamina), global::FixedFactory.dey(20)), 1));
                state.Precision = global::FixedMath.Min(global::FixedFactory.dey(HalfRange), global::Fixed.ddo(global::Fixed.ddo(state.Precision, state.Agility), global::FixedFactory.dey(65)));
                state.Experience = 5;
                low = global::Fixed.dda(-640 * Physics);
                high = global::Fixed.dda(-1064 * Physics);
                // modifier is Modifiers[7] scaled by hio. It selects weight, cap and bias between
                // fixed pairs through dbw.
                Fixed modifier = global::Fixed.ddo(Modifiers[7], global::FixedFactory.hio);
                // factor is a backDepth term over FrictionDamp, held at or above him and scaled by
                // BaseSpeed and Physics. low receives it scaled by dey(20), and high receives it
                // whole.
                factor = global::Fixed.dei(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(backDepth, global::FixedFactory.dey(FrictionDamp))), BaseSpeed) * Physics;
                low = global::Fixed.ddi(low, global::Fixed.ddo(factor, global::FixedFactory.dey(20)));
                high = global::Fixed.ddi(high, factor);
                Fixed weight = global::FixedMath.dbw(global::FixedFactory.dey(HalfRange), global::FixedFactory.dey(40), modifier);
                Fixed cap = global::FixedMath.dbw(global::FixedFactory.dey(MaxSpeed), global::FixedFactory.dey(180), modifier);
                Fixed bias = global::FixedMath.dbw(global::FixedFactory.dey(40), global::FixedFactory.dey(47), modifier);
                // factor mixes Pressure over HalfRange with weight, and the capped
                // Technique-plus-Precision value over cap with bias. It weights Endurance and then
                // rebuilds Pressure, so this is the last read of the incoming Pressure.
                factor = global::Fixed.ddi(global::Fixed.ddo(global::Fixed.dek(state.Pressure, HalfRange), weight), global::Fixed.ddo(global::Fixed.ddp(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), cap), cap), bias));
                state.Endurance = global::FixedMath.dbw(low, high, factor);
                state.Form = global::Fixed.dda(0);
                state.Pressure = global::Fixed.ddk(global::Fixed.dei(factor, FrictionDamp), 20);
                // Speed is a fixed value for dom (40) and dol (ArmAngle). The default case derives
                // it from depth with 65 and 20.
                switch (state.Kit) {
                case HitKind.dom:
                    state.Speed = global::Fixed.dda(40);
                    break;
                case HitKind.dol:
                    state.Speed = global::Fixed.dda(ArmAngle);
                    state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddn(global::Fixed.ddo(state.Confidence, state.Nerve), 1));
                    break;
                default:
                    state.Speed = global::Fixed.del(65, global::Fixed.dei(global::Fixed.del(1, depth), 20));
                    break;
                }
                state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(75));
                state.Tempo = global::Fixed.ddi(global::FixedFactory.dey(55), global::Fixed.ddo(state.Technique, global::FixedFactory.dey(20)));
            } else {
                // All other mode 2 shots become dot with Experience 5. A weak limb (Inventory bjy)
                // scales modifier by dey(33). Form is cleared, and Pressure is rebuilt by dbj from
                // its modifier-scaled value, a Technique-plus-Precision term and dew(HalfRange).
                Action = PhaseKind.dot;
                state.Experience = 5;
                Fixed agilityPenalty = global::Fixed.dda(0);
                Fixed agilityRatio = global::Fixed.dda(0);
                Fixed modifier = global::Fixed.ddo(Modifiers[7], global::FixedFactory.hio);
                bool weakLimb = state.Inventory == Limb.bjy;
                if (weakLimb) {
                    modifier = global::Fixed.ddo(modifier, global::FixedFactory.dey(33));
                }
                state.Form = global::Fixed.dda(0);
                state.Pressure = global::FixedMath.dbj(global::Fixed.ddo(state.Pressure, global::Fixed.dem(1, modifier)), global::Fixed.dei(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), global::Fixed.dda(2)), BlendMedium), global::FixedFactory.dew(HalfRange));
                // IsHandRight moves the rebuilt Pressure toward ShortRange by dbw with weight
                // HalfRange.
                if (IsHandRight) {
                    state.Pressure = global::FixedMath.dbw(state.Pressure, global::Fixed.dda(ShortRange), global::FixedFactory.dey(HalfRange));
                }
                // With a finished combo in state esq, low and high come from Confidence and
                // modifier plus extra. extra is FrictionDamp only for a weak limb whose
                // Modifiers[32] fails ddc. Example: in that case the bases are 840 + FrictionDamp
                // and 630 + FrictionDamp; otherwise they stay 840 and 630.
                if (ComboDone && ComboState == BounceType.esq) {
                    int extra = 0;
                    if (weakLimb && !global::Fixed.ddc(Modifiers[32])) {
                        extra = FrictionDamp;
                    }
                    low = global::Fixed.ddf(global::Fixed.ddj(global::Fixed.dem(840 + extra, global::Fixed.dei(state.Confidence, AnimOffset)), global::Fixed.dei(modifier, AnimOffset))) * Physics;
                    high = global::Fixed.ddf(global::Fixed.ddj(global::Fixed.dem(630 + extra, global::Fixed.dei(state.Confidence, 75)), global::Fixed.dei(modifier, BlendMedium))) * Physics;
                    state.Accuracy = global::Fixed.ddm(state.Accuracy, 1);
                    state.Tempo = global::FixedFactory.dey(90);
                    state.Confidence = global::Fixed.ddo(state.Confidence, global::FixedFactory.dey(115));
                    result = 90 + global::Fixed.ddb(global::Fixed.dek(global::Fixed.deh(HalfRange, state.Pressure), HalfRange));
                } else {
                    // Other shots take agilityPenalty and agilityRatio from Agility and modifier.
                    // low and high start at -540 and -1114 and are shifted by the backDepth term.
                    // result uses 75 and deh with 40 where the esq path uses 90 and HalfRange.
                    agilityPenalty = global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddp(global::Fixed.ddj(global::FixedFactory.dey(AnimOffset), global::Fixed.ddj(state.Agility, global::FixedFactory.dey(AnimOffset))), global::FixedFactory.dey(AnimOffset)));
                    agilityRatio = global::FixedMath.dbk(global::Fixed.ddp(global::Fixed.ddj(state.Agility, global::FixedFactory.dey(75)), global::FixedFactory.dey(HalfRange)));
                    agilityPenalty = global::Fixed.ddo(agilityPenalty, global::Fixed.ddj(global::FixedFactory.hin, global::Fixed.ddo(modifier, global::FixedFactory.dey(66))));
                    low = global::Fixed.dda(-540 * Physics);
                    high = global::Fixed.dda(-1114 * Physics);
                    factor = global::Fixed.dei(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(backDepth, global::FixedFactory.dey(FrictionDamp))), BaseSpeed) * Physics;
                    low = global::Fixed.ddi(low, global::Fixed.ddo(factor, global::FixedFactory.dey(20)));
                    high = global::Fixed.ddi(high, factor);
                    result = 75 + global::Fixed.ddb(global::Fixed.dek(global::Fixed.deh(40, state.Pressure), HalfRange));
                }
                // weight, cap and bias use ArmAngle to 55, 210 to 280 and ArmAngle to 37 by
                // modifier. factor reads the Pressure rebuilt above.
                Fixed weight = global::FixedMath.dbw(global::FixedFactory.dey(ArmAngle), global::FixedFactory.dey(55), modifier);
                Fixed cap = global::FixedMath.dbw(global::FixedFactory.dey(210), global::FixedFactory.dey(280), modifier);
                Fixed bias = global::FixedMath.dbw(global::FixedFactory.dey(ArmAngle), global::FixedFactory.dey(37), modifier);
                factor = global::Fixed.ddi(global::Fixed.ddo(global::Fixed.dek(state.Pressure, HalfRange), weight), global::Fixed.ddo(global::Fixed.ddp(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), cap), cap), bias));
                state.Endurance = global::Fixed.ddi(global::Fixed.ddo(low, global::Fixed.del(1, factor)), global::Fixed.ddo(high, factor));
                // Speed depends on Kit. dol also moves Endurance by a Stamina term, adds a
                // Nerve-based Accuracy term and sets Tempo to dey(140).
                switch (state.Kit) {
                case HitKind.dom:
                    state.Speed = global::Fixed.dem(80, global::Fixed.dei(state.Stamina, 35));
                    break;
                case HitKind.dol:
                    state.Speed = global::Fixed.dem(65, global::Fixed.dei(state.Stamina, AnimOffset));
                    state.Endurance = global::Fixed.ddj(state.Endurance, global::Fixed.dei(state.Stamina, 80) * Physics);
                    state.Accuracy = global::Fixed.ddi(state.Accuracy, global::Fixed.ddn(global::Fixed.ddo(state.Confidence, global::Fixed.ddo(global::Fixed.ddk(state.Nerve, 1), global::FixedFactory.dey(35))), 1));
                    state.Tempo = global::FixedFactory.dey(140);
                    break;
                default:
                    // For the default Kit, Speed coefficients depend on weakLimb: base 76 or 82,
                    // Technique 18 or 20, agilityRatio 5 or 8, modifier 2 or 3. agilityPenalty is
                    // weighted by AnchorIndex. On the esq path, agilityRatio and agilityPenalty
                    // are still dda(0).
                    state.Speed = global::Fixed.ddj(global::Fixed.ddj(global::Fixed.ddi(global::Fixed.ddi(global::Fixed.dem(weakLimb ? 76 : 82, global::Fixed.dei(state.Technique, weakLimb ? 18 : 20)), global::Fixed.dei(agilityRatio, weakLimb ? 5 : 8)), global::Fixed.dei(modifier, weakLimb ? 2 : 3)), global::Fixed.dei(global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddo(state.Confidence, global::FixedFactory.dey(AnimOffset))), AnimOffset)), global::Fixed.dei(agilityPenalty, AnchorIndex));
                    break;
                }
                // Every outcome of this branch scales Accuracy by dey(66) and Precision by dem(1,
                // ...) of modifier over HalfRange.
                state.Accuracy = global::Fixed.ddo(state.Accuracy, global::FixedFactory.dey(66));
                state.Precision = global::Fixed.ddo(state.Precision, global::Fixed.dem(1, global::Fixed.ddo(modifier, global::FixedFactory.dey(HalfRange))));
            }
        } else {
            // Any mode other than 1, 2 or 3 gives dov with result AnimOffset and Experience
            // ShortRange. Focus is cleared here, as it is in mode 2.
            state.Focus = global::Fixed.dda(0);
            Action = PhaseKind.dov;
            result = AnimOffset;
            state.Experience = ShortRange;
            low = global::Fixed.dda(-640 * Physics);
            high = global::Fixed.dda(-790 * Physics);
            factor = global::Fixed.ddn(global::FixedMath.Min(global::Fixed.ddi(state.Technique, state.Precision), global::Fixed.dda(2)), 1);
            // Endurance is dbw between -640 and -790 by factor, plus a depth term bounded by dbj
            // between ddf(dey(75)) and dey(HalfRange) and scaled by 200 and Physics.
            state.Endurance = global::Fixed.ddi(global::FixedMath.dbw(low, high, factor), global::Fixed.dei(global::FixedMath.dbj(global::Fixed.ddl(depth, 1), global::Fixed.ddf(global::FixedFactory.dey(75)), global::FixedFactory.dey(HalfRange)), 200) * Physics);
            state.Discipline = global::Fixed.ddo(state.Discipline, global::FixedFactory.dey(35));
            if (state.Kit == HitKind.dol) {
                state.Speed = global::Fixed.ddi(global::Fixed.dem(60, global::Fixed.dei(state.Stamina, 5)), global::Fixed.dei(factor, 5));
                state.Endurance = global::Fixed.ddl(state.Endurance, 125 * Physics);
            } else {
                // Form is replaced only when both Form and Pressure fail ddc, so an existing Form
                // or Pressure is kept.
                if (!global::Fixed.ddc(state.Form) && !global::Fixed.ddc(state.Pressure)) {
                    state.Form = global::Fixed.dei(factor, BlendMedium);
                }
                // Speed uses a dbw weight between HalfRange and 100 from dbn(depth) capped at
                // dda(1).
                state.Speed = global::Fixed.ddo(global::Fixed.ddi(global::Fixed.dem(70, global::Fixed.dei(state.Stamina, 20)), global::Fixed.dei(factor, 5)), global::FixedMath.dbw(global::FixedFactory.dey(HalfRange), global::FixedFactory.dey(100), global::FixedMath.Min(global::FixedMath.dbn(depth), global::Fixed.dda(1))));
                // Only a Pressure passing def against 0 takes off a depth term from both Speed and
                // Endurance.
                if (global::Fixed.def(state.Pressure, 0)) {
                    factor = global::FixedMath.dbk(global::Fixed.dei(global::Fixed.ddj(depth, global::FixedFactory.dey(HalfRange)), 3));
                    state.Speed = global::Fixed.ddj(state.Speed, global::Fixed.deh(5, factor));
                    state.Endurance = global::Fixed.ddj(state.Endurance, global::Fixed.deh(BaseSpeed * Physics, factor));
                }
            }
            // Precision goes through ddn, dbs and ddn again, in that order.
            state.Precision = global::FixedMath.dbs(global::Fixed.ddn(state.Precision, 1));
            state.Precision = global::Fixed.ddn(state.Precision, 1);
            // Accuracy goes through ddj with FixedMath.Min of two terms: Accuracy scaled by 60
            // outside dol or 40 for dol, and Nerve scaled by dda(2) outside dol or BaseSpeed for
            // dol.
            state.Accuracy = global::Fixed.ddj(state.Accuracy, global::FixedMath.Min(global::Fixed.ddo(state.Accuracy, (state.Kit != HitKind.dol) ? global::FixedFactory.dey(60) : global::FixedFactory.dey(40)), global::Fixed.ddo(state.Nerve, (state.Kit != HitKind.dol) ? global::Fixed.dda(2) : global::FixedFactory.dey(BaseSpeed))));
            // Tempo is built from BaseSpeed, depth and Reserve.y * Physics, and FixedMath.Max
            // holds it at or above him.
            state.Tempo = global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddi(global::FixedFactory.dey(BaseSpeed), global::Fixed.ddo(global::Fixed.ddo(global::FixedFactory.dey(AnimOffset), global::FixedMath.Min(global::FixedFactory.hin, global::Fixed.ddi(depth, global::FixedFactory.dey(FrictionDamp)))), global::FixedMath.Min(global::FixedFactory.him, state.Reserve.y * Physics))));
        }
        // Shared steps start here and run after every branch. Boost scales Accuracy, and dol and
        // dom also take HitRangeBackhand scaled by dey(95).
        state.Accuracy = global::Fixed.ddo(state.Accuracy, Boost);
        if (state.Kit == HitKind.dol || state.Kit == HitKind.dom) {
            state.Accuracy = global::Fixed.ddo(state.Accuracy, global::Fixed.ddo(HitRangeBackhand, global::FixedFactory.dey(95)));
        }
        // Power is derived only when Accuracy passes ddv against Nerve. It is -1 when that test
        // fails, and also when the ddj result passes ddx against dei(Nerve, 3); that second case
        // additionally scales Precision. Otherwise Power is the excess over 3 * Nerve measured by
        // Nerve through ddp.
        if (global::Fixed.ddv(state.Accuracy, state.Nerve)) {
            state.Power = global::Fixed.ddj(state.Accuracy, state.Nerve);
            if (global::Fixed.ddx(state.Power, global::Fixed.dei(state.Nerve, 3))) {
                state.Precision = global::Fixed.ddo(state.Precision, global::Fixed.dej(1, global::Fixed.ddk(global::Fixed.ddo(state.Power, global::FixedFactory.dey(HalfRange)), 1)));
                state.Power = global::Fixed.dda(-1);
            } else {
                state.Power = global::Fixed.ddp(global::Fixed.ddj(state.Power, global::Fixed.dei(state.Nerve, 3)), state.Nerve);
            }
        } else {
            state.Power = global::Fixed.dda(-1);
        }
        // Only a Form passing ddc is adjusted here. Pressure is scaled by dey(-40) when it also
        // passes ddc. A Ranking.d past GetFloorLimit() scaled by 66 caps Form at Range scaled by
        // dbw weighted with Technique.
        if (global::Fixed.ddc(state.Form)) {
            if (global::Fixed.ddc(state.Pressure)) {
                state.Pressure = global::Fixed.ddo(state.Pressure, global::FixedFactory.dey(-40));
            }
            Fixed floorLimit = global::Fixed.ddo(GetFloorLimit(), global::FixedFactory.dey(66));
            if (global::Fixed.ddx(state.Ranking.d, floorLimit)) {
                factor = global::FixedMath.dbw(global::Fixed.ddp(state.Ranking.d, floorLimit), global::FixedFactory.hin, global::Fixed.ddn(state.Technique, 1));
                state.Form = global::FixedMath.Min(state.Form, global::Fixed.ddo(state.Range, factor));
            }
        }
        // speedZone is 100 scaled by Scale2. A Ranking.d passing ddx against it caps Speed by a
        // value chosen between two Strength-based bounds, damped by Bonus through ApplyDamping
        // when Bonus passes ddc. FixedMath.Min means this step can only keep or lower Speed.
        Fixed speedZone = global::Fixed.deh(100, Scale2);
        if (global::Fixed.ddx(state.Ranking.d, speedZone)) {
            factor = global::Fixed.ddp(global::FixedMath.Max(global::FixedFactory.him, global::Fixed.ddj(state.Strength, global::FixedFactory.dey(HalfRange))), global::FixedFactory.dey(HalfRange));
            Fixed speedCap = global::FixedMath.dbw(global::Fixed.dem(70, global::Fixed.deh(ShortRange, factor)), global::Fixed.dem(140, global::Fixed.deh(BlendMedium, factor)), global::FixedMath.dbr(global::Fixed.ddp(state.Ranking.d, speedZone), global::FixedFactory.dey(FrictionDamp)));
            if (global::Fixed.ddc(Bonus)) {
                speedCap = global::Fixed.ddo(speedCap, ApplyDamping(global::Fixed.del(1, global::Fixed.ddo(Bonus, global::FixedFactory.dey(FrictionDamp))), state.Strength));
            }
            state.Speed = global::FixedMath.Min(state.Speed, speedCap);
        }
        // opponentDepth reads Court.Players at index state.Age, so state.Age must be a valid index
        // there. It feeds the net-line check and the final dor and dop check.
        Fixed opponentDepth = global::FixedMath.dbi(Court.Players[state.Age].PosY);
        // Only Hand dme or dmf enters. Hand is assigned only in the dor, dou and dos branches, so
        // in every other branch the Hand carried in on state decides whether this runs.
        if (state.Hand == DataMode.dme || state.Hand == DataMode.dmf) {
            // reach is dem(1, Technique). Reserve.y adds to Endurance when it passes ddx against
            // ddf(reach), weighted 66, or ddw against reach, weighted 33. Reserve.x adds to
            // Discipline, weighted 90, on either side.
            Fixed reach = global::Fixed.dem(1, state.Technique);
            if (global::Fixed.ddx(state.Reserve.y * Physics, global::Fixed.ddf(reach))) {
                state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.ddo(global::Fixed.dei(global::Fixed.ddi(state.Reserve.y, reach * Physics), 100), global::FixedFactory.dey(66)));
            } else if (global::Fixed.ddw(state.Reserve.y * Physics, reach)) {
                state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.ddo(global::Fixed.dei(global::Fixed.ddj(state.Reserve.y, reach * Physics), 100), global::FixedFactory.dey(33)));
            }
            if (global::Fixed.ddw(state.Reserve.x, reach)) {
                state.Discipline = global::Fixed.ddi(state.Discipline, global::Fixed.ddo(global::Fixed.dei(global::Fixed.ddj(state.Reserve.x, reach), 100), global::FixedFactory.dey(90)));
            } else if (global::Fixed.ddx(state.Reserve.x, global::Fixed.ddf(reach))) {
                state.Discipline = global::Fixed.ddi(state.Discipline, global::Fixed.ddo(global::Fixed.dei(global::Fixed.ddi(state.Reserve.x, reach), 100), global::FixedFactory.dey(90)));
            }
            // netLine is 715, so the span used below is 1189 - 715 = 474. When opponentDepth
            // passes deg against 715, factor is ddl(opponentDepth, 715) through dek by 474, held
            // at or above dey(BaseSpeed). It scales an Endurance term, and DefenseStat picks a
            // Precision scale of HalfRange or 75.
            int netLine = 715;
            if (global::Fixed.deg(opponentDepth, netLine)) {
                factor = global::FixedMath.Max(global::FixedFactory.dey(BaseSpeed), global::Fixed.dek(global::Fixed.ddl(opponentDepth, netLine), 1189 - netLine));
                state.Endurance = global::Fixed.ddi(state.Endurance, global::Fixed.deh(BaseSpeed, factor) * Physics);
                if (global::Fixed.deg(DefenseStat, 1)) {
                    state.Precision = global::Fixed.ddo(state.Precision, global::FixedFactory.dey(HalfRange));
                } else {
                    state.Precision = global::Fixed.ddo(state.Precision, global::FixedFactory.dey(75));
                }
            }
        }
        // Only Action values dor and dop get this Precision and Sharpness scaling, and only when
        // opponentDepth passes ded against 640. Action was set by the branch above, so this test
        // reads this call's outcome.
        if (global::Fixed.ded(opponentDepth, 640) && (Action == PhaseKind.dor || Action == PhaseKind.dop)) {
            state.Precision = global::Fixed.ddo(state.Precision, global::FixedFactory.dey(130));
            state.Sharpness = global::Fixed.ddo(state.Sharpness, global::FixedFactory.dey(75));
        }
        // ApplySolverStep runs after every field above is set. result is a local int, so the call
        // cannot change the value returned.
        ApplySolverStep(state);
        return result;
    }
}
