/*
 * Immutable outcome of one damage application: the damage taken, any excess damage, whether
 * shields stopped it, and whether hit visuals should be skipped. HitEffectController reads the
 * last two flags to choose or suppress its screen flash.
 */
namespace LORVEVEX.DamageRelated
{
    public class DamageResult
    {
        private readonly bool _wasStoppedByShields;
        private readonly float _damageTaken;

        /// <summary>
        /// Only damageTaken is required. Omitted arguments mean no excess, not stopped by shields,
        /// and visuals shown.
        /// </summary>
        public DamageResult(float damageTaken, float excessDamage = 0, bool wasStoppedByShields = false, bool skipVisualEffect = false)
        {
            _wasStoppedByShields = wasStoppedByShields;
            _excessDamage = excessDamage;
            _damageTaken = damageTaken;
            _skipVisualEffect = skipVisualEffect;
        }

        public bool wasStoppedByShields => _wasStoppedByShields;

        public float excessDamage => _excessDamage;

        public float damageTaken => _damageTaken;
        public bool SkipVisualEffect => _skipVisualEffect;

        private readonly float _excessDamage;
        private readonly bool _skipVisualEffect;
    }
}
