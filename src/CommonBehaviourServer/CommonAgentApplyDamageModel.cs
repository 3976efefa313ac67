/*
 * Adjusts the stock multiplayer damage: with GfMode on, non-melee weapons deal nothing; a Bandage
 * deals 1 or 0 depending on Healing; other melee hits are scaled by attack type.
 */
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.CommonBehaviourServer
{
    public class CommonAgentApplyDamageModel : MultiplayerAgentApplyDamageModel
    {
        public override float CalculateDamage(in AttackInformation attackInformation,
            in AttackCollisionData collisionData, in MissionWeapon weapon, float baseDamage)
        {
            float originalDamage = base.CalculateDamage(attackInformation, collisionData, weapon, baseDamage);

            // Unarmed hits keep the stock value, and returning here also keeps the later
            // CurrentUsageItem and Item.Name reads from being reached.
            if (weapon.IsEmpty || weapon.Item == null)
            {
                return originalDamage;
            }

            // Because this check runs first, in GfMode a Bandage whose current usage is not melee
            // returns 0 even when Healing is on.
            if (Config.Get().GfMode)
            {
                if (!weapon.CurrentUsageItem.IsMeleeWeapon)
                {
                    return 0f;
                }
            }

            if (weapon.Item.Name.ToString() == "Bandage")
            {
                if (Config.Get().Healing)
                    return 1f;
                return 0f;
            }

            // Example: a base result of 40 gives 20 for an alternative melee attack, 60 for a
            // normal melee attack and 40 for a ranged hit.
            return weapon.CurrentUsageItem.IsMeleeWeapon
                ? (collisionData.IsAlternativeAttack ? originalDamage / 2f : originalDamage * 1.5f)
                : originalDamage;
        }
    }
}
