/*
 * Plays a melee kill animation on the unit, then kills the unit when the animation completes. It
 * uses the weapon's enemy animation asset when the weapon has one.
 */
using UnityEngine;

namespace NAI
{
    public class MeleeDeathExecutor : Executor
    {
        private const string MELEE_CLIP_NAME = "Take 001";

        private readonly MeleeKillWeapon _weapon;
        private bool _died;

        public MeleeDeathExecutor(UnitMind mind, MeleeKillWeapon weapon) : base(mind)
        {
            _weapon = weapon;
        }

        public override void OnStart()
        {
            Unit unit = _mind.GetUnit();
            // The unit is stopped first, when it has navigation, so it doesn't keep moving during
            // the kill animation.
            unit.MarkDuringNeutralization();
            if (unit.GetNavi() != null)
                unit.GetNavi().Stop();

            GameObject animationSource = null;
            if (_weapon != null && !string.IsNullOrEmpty(_weapon.EnemyAnimationPath))
            {
                animationSource = Zenmetor.AssetBundles.AssetBundles.Load(_weapon.EnemyAnimationPath) as GameObject;
            }
            unit.GetBodyHuman().PlayMelee(animationSource, false, MELEE_CLIP_NAME);
        }

        public override void OnAnimationComplete(bool isReverse, string animName)
        {
            // Any completed animation triggers the death, but only once, guarded by _died.
            if (_died)
                return;

            _died = true;
            _mind.GetUnit().Die(new HitParams(HitParams.Type.Melee));
        }

        public override string GetName()
        {
            return "MeleeDeathExecutor";
        }
    }
}
