// Stand-in for the game (plain stand-in, not the game's code): the run, the director that places
// spawns in open space, interactables and the components the plug-in only sets or removes.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    /// <summary>
    /// The game's random number generator, seeded.
    /// </summary>
    public class Xoroshiro128Plus
    {
        readonly System.Random random;

        /// <summary>
        /// This wraps System.Random seeded with the seed's two halves XORed together, so a given
        /// seed yields other numbers than a real xoroshiro128+ generator would.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) => random = new System.Random((int)(seed ^ seed >> 32));

        public int RangeInt(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);

        public float RangeFloat(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class RoR2Application
    {
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus((ulong)DateTime.Now.Ticks);
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public Xoroshiro128Plus treasureRng;
        internal float startTime;

        /// <summary>
        /// Grows by about 5% a minute of the run.
        /// </summary>
        public float difficultyCoefficient => 1 + 0.0506f * (Time.time - startTime) / 60;

        void Awake()
        {
            instance = this;
            startTime = Time.time;
        }

        public int GetDifficultyScaledCost(int baseCost) => (int)(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));
    }

    public class DirectorPlacementRule
    {
        public float minDistance, maxDistance;
        public PlacementMode placementMode;
        public Vector3 position;
        public bool preventOverhead;

        public enum PlacementMode
        {
            Approximate
        }
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;
        public GameObject summonerBodyObject;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    public class DirectorCore : MonoBehaviour
    {
        public static DirectorCore instance;

        void Awake() => instance = this;

        /// <summary>
        /// Places the card's prefab at a random point between the rule's minimum and maximum
        /// distance around its position.
        /// </summary>
        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest)
        {
            // This stub never fails and ignores the node graph, hull size, node flags and
            // preventOverhead, placing on a flat ring at the rule's height. The game picks a node
            // from the stage's graph and can return null when none fits.
            var rule = directorSpawnRequest.placementRule;
            float angle = directorSpawnRequest.rng.RangeFloat(0, 2 * Mathf.PI);
            float distance = directorSpawnRequest.rng.RangeFloat(rule.minDistance, rule.maxDistance);
            var position = rule.position + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * distance;
            return directorSpawnRequest.spawnCard.DoSpawn(position, Quaternion.identity, directorSpawnRequest);
        }
    }

    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;
        public bool sendOverNetwork, occupyPosition;
        public HullClassification hullSize;
        public Navigation.MapNodeGroup.GraphType nodeGraphType;
        public Navigation.NodeFlags requiredFlags, forbiddenFlags;
        public int directorCreditCost;
        public EliteRules eliteRules;

        public enum EliteRules
        {
            Default
        }

        internal virtual GameObject DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest) => Object.Instantiate(prefab, position, rotation);
    }

    public class InteractableSpawnCard : SpawnCard
    {
        public bool orientToFloor, slightlyRandomizeOrientation, skipSpawnWhenSacrificeArtifactEnabled;
        public float weightScalarWhenSacrificeArtifactEnabled = 1;
        public int maxSpawnsPerStage = -1;
    }

    public class CharacterSpawnCard : SpawnCard
    {
        public bool noElites, forbiddenAsBoss;

        /// <summary>
        /// Spawns the master, on the request's team (the monsters' by default), and its body.
        /// </summary>
        internal override GameObject DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            var masterObject = Object.Instantiate(prefab, position, rotation);
            var master = masterObject.GetComponent<CharacterMaster>();
            master.teamIndex = spawnRequest.teamIndexOverride ?? TeamIndex.Monster;
            master.SpawnBody(position, rotation);
            return masterObject;
        }
    }

    public enum HullClassification
    {
        Human
    }

    public enum CostTypeIndex
    {
        None,
        Money
    }

    public interface IInteractable
    {
        void OnInteractionBegin(Interactor activator);
    }

    public class Interactor : MonoBehaviour
    {
    }

    public class PurchaseInteraction : MonoBehaviour, IInteractable
    {
        public CostTypeIndex costType;
        public int cost;
        public string displayNameToken, contextToken;
        public bool available = true;

        /// <summary>
        /// This only marks the interactable unavailable: the cost is neither checked nor paid here,
        /// unlike the game's purchase.
        /// </summary>
        public void OnInteractionBegin(Interactor activator) => available = false;
    }

    public class BarrelInteraction : MonoBehaviour, IInteractable
    {
        public bool opened;

        public void OnInteractionBegin(Interactor activator) => opened = true;
    }

    public class GenericPickupController : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// This removes the pickup without giving its item to anyone, unlike the game, where
        /// picking it up grants the item.
        /// </summary>
        public void OnInteractionBegin(Interactor activator) => Destroy(gameObject);
    }

    public class VehicleSeat : MonoBehaviour, IInteractable
    {
        public void OnInteractionBegin(Interactor activator)
        {
        }
    }

    public class NetworkUIPromptController : MonoBehaviour
    {
    }

    public class InteractionProcFilter : MonoBehaviour
    {
        public bool shouldAllowOnInteractionBeginProc = true;
    }

    public class GenericDisplayNameProvider : MonoBehaviour
    {
        public string displayToken;
    }

    public class NetworkedBodyAttachment : MonoBehaviour
    {
        public GameObject attachedBodyObject;

        public void AttachToGameObjectAndSpawn(GameObject newAttachedBodyObject, string attachedBodyChildName)
        {
            attachedBodyObject = newAttachedBodyObject;
            transform.parent = newAttachedBodyObject.transform;
            transform.localPosition = Vector3.zero;
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
    }

    public class ApplyTorqueOnStart : MonoBehaviour
    {
    }

    public class Deployable : MonoBehaviour
    {
    }

    public class RadialForce : MonoBehaviour
    {
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
    }
}

namespace RoR2.Navigation
{
    [Flags]
    public enum NodeFlags
    {
        None = 0,
        NoChestSpawn = 1
    }

    public class MapNodeGroup
    {
        public enum GraphType
        {
            Ground
        }
    }
}

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public string customName;
    }
}
