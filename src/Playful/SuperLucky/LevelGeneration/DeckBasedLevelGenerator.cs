/*
 * Builds a level at scene start from weighted decks of prefabs. Platform, jump and encounter cards
 * are drawn from socket sets in the configured categories. Platforms are chained edge to edge from
 * _startingEdge, with an optional jump after each, and encounters are then spread over the placed
 * platforms in proportion to their length. DoGeneration drives the run: it fixes the seed, which
 * is kept in StaticData across reloads, and builds the decks with BuildDeck. It places each card
 * through PlaceSingle, which uses PickEdges to choose the entry and exit edges and SnapPlatform to
 * align the piece and check it for overlap. Generation ops are told of Begin, SocketsSelected,
 * PlatformsFinished and End, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Playful.Unity.Debug;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    public class DeckBasedLevelGenerator : LevelGenerator
    {
        /// <summary>
        /// Kept in StaticData, so a scene reload reuses the stored seed and filter; pressing G in
        /// Update clears it. A non-empty SocketFilterList keeps only sets whose socket name is in
        /// the list, for platform and encounter lotteries but not for jumps.
        /// </summary>
        public class PersistedGenerationData
        {
            public bool SeedWasSelected;
            public int Seed;
            public List<string> SocketFilterList = new List<string>();
        }

        /// <summary>
        /// Lottery entry for BuildDeck pairing a socket with one of its object sets; BuildDeck
        /// replaces both with per-generation copies.
        /// </summary>
        public class SetInfo
        {
            public GenerationSocket Socket;
            public ObjectSet Set;
        }

        public const string DefaultCardFolder = "LevelGeneration/Sockets";

        /// <summary>
        /// Folder passed to _socketLookup.LoadSockets at the start of DoGeneration.
        /// </summary>
        [SerializeField] private string _cardFolder = DefaultCardFolder;

        /// <summary>
        /// Category lists feeding the platform, encounter and jump lotteries; each socket
        /// contributes its Platforms, PlacementItems or Jumps set respectively.
        /// </summary>
        [SerializeField] private List<string> _platformCategories = new List<string>();
        [SerializeField] private List<string> _encounterCategories = new List<string>();
        [SerializeField] private List<string> _jumpCategories = new List<string>();

        /// <summary>
        /// The platform card count is drawn from this range with both ends included, before the end
        /// piece is added.
        /// </summary>
        [SerializeField] private int _minCardsPerLevel = 20;
        [SerializeField] private int _maxCardsPerLevel = 30;

        /// <summary>
        /// Number of set draws per deck in BuildDeck; repeat draws are allowed, so a deck can hold
        /// fewer distinct sets than this.
        /// </summary>
        [SerializeField] private int _maximumTypesToPick = 5;

        /// <summary>
        /// Each item's tickets and each picked set's lottery weight are scaled by a random factor
        /// in this range, times WeightMultiplierForGranularity.
        /// </summary>
        [SerializeField] private float _minWeightMultiplier = 0.25f;
        [SerializeField] private float _maxWeightMultiplier = 3.0f;
        private const int WeightMultiplierForGranularity = 10;
        /// <summary>
        /// Share of encounter slots left empty, drawn once per level.
        /// </summary>
        [SerializeField] private float _minEncounterSpaceRatio;
        [SerializeField] private float _maxEncounterSpaceRatio = 0.5f;
        /// <summary>
        /// Jump cards as a share of platform cards; at 1.0 every platform can be followed by a
        /// jump.
        /// </summary>
        [SerializeField] private float _minJumpRatio = 0.0f;
        [SerializeField] private float _maxJumpRatio = 1.0f;

        [SerializeField] private SocketLookup _socketLookup;

        /// <summary>
        /// Encounter slots per world unit between a platform's entry and exit connectors; 0.1 means
        /// one slot per 10 units.
        /// </summary>
        [SerializeField] private float _cardsPerUnitTraveled = 0.1f;

        [Tooltip("Bias direction for building our platforms. For better variance, this value should change as we go through the level, and/or have a slightly randomized forward direction.")]
        [SerializeField] private Vector3 _forwardDirection = Vector3.forward;
        
        [Tooltip("Minimum dot product of the forward vector of a snap point and the ForwardDirection to consider it a good exit.")]
        [SerializeField] private float _minimumForwardDot = -0.1f;

        [Tooltip("When snapping arc connectors, this is how much rotation relative to the forward direction that's allowed.")]
        [SerializeField] private float _rotationArcConstraint = 45.0f;

        [Tooltip("How far to inset the box volume size when determining if a platform will overlap others (Prevents boxes flush against each other counting as overlapped).")]
        [SerializeField] private float _boxSizeInset = 0.1f;

        [Tooltip("Threshold for rejecting a platform exit (if it's exit position - start position offset dot relative to the our desired direction is below this threshold, the platform will be rejected).")]
        [SerializeField] private float _hardDotConstraint;

        /// <summary>
        /// Fresh instances tried per platform card before the failure recovery path runs.
        /// </summary>
        [SerializeField] private int _maxPlaceAttempts = 10;

        [Tooltip("The first edge to create a platform from.")]
        [SerializeField] private SnapEdge _startingEdge;
        
        /// <summary>
        /// A seed stored in PersistedGenerationData takes priority over this value, and a generated
        /// seed is written back here so the Seed property reports it.
        /// </summary>
        [Tooltip("_seed for the level. If this is 0, a random one will be generated.")]
        [SerializeField] private int _seed;

        /// <summary>
        /// Placed with the direction check off when a card fails, to give the chain a new edge
        /// before the card is retried.
        /// </summary>
        [SerializeField] private GameObject _failureRecoveryPlatform;
        /// <summary>
        /// Inserted into the platform deck after shuffling, so its position is fixed rather than
        /// random.
        /// </summary>
        [SerializeField] private GameObject _endLevelPiece;

        /// <summary>
        /// Replaced with a new list on each DoGeneration; it holds platform cards only, not jumps
        /// or recovery platforms, so only these receive encounters.
        /// </summary>
        [NonSerialized] private List<GameObject> _placedPlatforms = new List<GameObject>();

        /// <summary>
        /// Hands out the platforms one by one without exposing the list itself.
        /// </summary>
        public override IEnumerable<GameObject> PlacedPlatforms
        {
            get
            {
                foreach (var platform in _placedPlatforms)
                {
                    yield return platform;
                }
            }
        }

        public override int PlacedPlatformCount
        {
            get { return _placedPlatforms.Count; }
        }

        public override int Seed
        {
            get { return _seed; }
        }

        /// <summary>
        /// Falls back to a tickets-weighted draw over all sockets in the requested category when
        /// the base class finds none under its regular constraints; returns null when that category
        /// has no sockets.
        /// </summary>
        public override GenerationSocket GetSocketForMeta(LevelGenerator.SocketMeta meta)
        {
            // Try to grab one based on the regular constraints.
            var socket = base.GetSocketForMeta(meta);
            if (socket != null)
            {
                return socket;
            }

            var sockets = _socketLookup.GetListByCategory(meta.CategoryConstraint);
            if (sockets == null
            ||  sockets.Count == 0)
            {
                return null;
            }

            var drawLottery = new Lottery<GenerationSocket>();
            for (int socketIx = 0; socketIx < sockets.Count; ++socketIx)
            {
                var mySocket = sockets[socketIx];
                drawLottery.Add(mySocket, mySocket.Tickets);
            }
            
            return drawLottery.Draw();
        }
        

        /// <summary>
        /// Builds the deck from our socket set lottery.
        /// </summary>
        private Deck<PrefabCard> BuildDeck(Lottery<SetInfo> setLottery, int cardCount)
        {
            // Build our lottery of instantiated sockets.
            var socketLottery = new Lottery<SetInfo>();

            {
                // Works in two stages: first up to _maximumTypesToPick sets are drawn and copied,
                // each with its own random weight; then cardCount cards are drawn with replacement
                // from those copies.
                var selection = StaticData.Get<GenerationSelection>();

                // Build our pseudo-random selection from the cumulative lottery of cards in each category.
                for (int sourceSocketIx = 0; sourceSocketIx < _maximumTypesToPick; sourceSocketIx++)
                {
                    // A null draw only logs, so the socket lottery can end up with fewer entries
                    // than _maximumTypesToPick.
                    var setInfo = setLottery.Draw();
                    if (setInfo == null)
                    {
                        DebugPlayful.LogError("FAILED TO DRAW A SET FROM THE SET LOTTERY.");
                        continue;
                    }

                    // Randomize weight multipliers on each card, on a copy of the set so the
                    // source asset keeps its tickets from one generation to the next. The pick
                    // gets its own SetInfo, so a set drawn again is copied from the source and
                    // not from an earlier pick's copy.
                    setInfo = new SetInfo { Socket = setInfo.Socket, Set = setInfo.Set };
                    setInfo.Set = Instantiate(setInfo.Set);
                    for (int ticketIx = 0; ticketIx < setInfo.Set.Items.Count; ++ticketIx)
                    {
                        // With the default range of 0.25 to 3.0, an item ends up with 2.5 to 30
                        // times its authored tickets, rounded.
                        var ticketInfo = setInfo.Set.Items[ticketIx];
                        // Multiplying by 10 before rounding keeps small weights from rounding
                        // down to zero. For example, 3 tickets with a multiplier of 0.25 give
                        // round(7.5), which is 8.
                        ticketInfo.Tickets = Mathf.RoundToInt(
                            ticketInfo.Tickets * WeightMultiplierForGranularity
                                               * UnityEngine.Random.Range(_minWeightMultiplier,
                                                   _maxWeightMultiplier));
                    }
                    
                    // The socket is copied too, so SetSlot and RandomizeForSlot change only this
                    // pick; the loop index in the slot name keeps two picks of the same socket on
                    // different slots.
                    setInfo.Socket = Instantiate(setInfo.Socket);
                    setInfo.Socket.SetSlot($"Slot_{setInfo.Socket.CategoryID}_{setInfo.Socket.TypeID}_{sourceSocketIx}");
                    setInfo.Socket.RandomizeForSlot(selection);

                    // Don't bother drawing from a set multiple times.
                    socketLottery.Add(setInfo, Mathf.RoundToInt(WeightMultiplierForGranularity * UnityEngine.Random.Range(_minWeightMultiplier, _maxWeightMultiplier)));
                }
            }

            var deck = new Deck<PrefabCard>();

            // Draw our actual desired card counts.
            for (int cardIx = 0; cardIx < cardCount; ++cardIx)
            {
                // A null set or prefab skips the card without redrawing, so the deck can hold
                // fewer than cardCount cards.
                var setInfo = socketLottery.Draw();

                // So, something we should not do.
                if (setInfo == null
                 || setInfo.Set == null)
                {
                    DebugPlayful.LogErrorFormat("NULL set drawn");
                    continue;
                }

                var newGO = setInfo.Set.GetPrefab();
                if (newGO == null)
                {
                    DebugPlayful.LogErrorFormat("NULL prefab drawn from set {0}", setInfo.Set.name);
                    continue;
                }

                // Every card carries its pick's socket copy, which TryEncounterPlacement reads for
                // the slot.
                deck.AddCard(
                    new PrefabCard()
                    {
                        Prefab = newGO,
                        Socket = setInfo.Socket,
                    }, 1);
            }

            return deck;
        }

        /// <summary>
        /// Deck entry: a prefab plus the socket copy it came from; the end-piece card has no
        /// socket. WasPlaceAttemptMade lets DoGeneration put a failed card back into the deck once.
        /// </summary>
        private class PrefabCard
        {
            public bool WasPlaceAttemptMade;
            public GameObject Prefab;
            public GenerationSocket Socket;
        }

        /// <summary>
        /// Places one instance after currentEdge. It runs the pre-placement wonk, picks entry and
        /// exit edges, snaps and overlap-checks the piece, and, unless
        /// ignoreHardDirectionConstraint is set, rejects pieces whose exit leads against
        /// _forwardDirection. On success it records the connectors the encounter pass measures,
        /// runs any SubPlatformPlacer and applies the post-placement wonk. nextEdge is null for a
        /// piece with no exit. Apart from the direction rejection, failures leave the instance for
        /// the caller to destroy.
        /// </summary>
        private bool PlaceSingle(GameObject currentPlatform, SnapEdge currentEdge, bool ignoreHardDirectionConstraint, out SnapEdge nextEdge)
        {
            SpawnedObjectMeta meta = HelperFunctions.EnsureComponent<SpawnedObjectMeta>(currentPlatform);
            nextEdge = null;

            // The pre-placement wonk runs before PickEdges and SnapPlatform read the edges.
            Wonkifier wonkifier = currentPlatform.GetComponent<Wonkifier>();
            if (wonkifier != null)
            {
                wonkifier.Wonkify(Wonkifier.WonkPhase.PrePlacement);
            }

            // PickEdges fills nextEdge even when snapping then fails, so callers check the return
            // value and not only nextEdge.
            if (PickEdges(currentPlatform, currentEdge, out var desiredAttachment, out nextEdge))
            {
                if (SnapPlatform(currentPlatform, desiredAttachment, currentEdge))
                {
                    if (!ignoreHardDirectionConstraint && nextEdge != null)
                    {
                        // This checks the vector from the entry edge to the exit edge, not the way
                        // the exit edge faces. Going below _hardDotConstraint throws the platform
                        // away. A platform with no exit, such as an end piece, has no such vector.
                        if (Vector3.Dot(
                                (nextEdge.transform.position - desiredAttachment.transform.position).normalized,
                                _forwardDirection) < _hardDotConstraint)
                        {
                            meta.Invalidate();
                            UnityEngine.Object.Destroy(currentPlatform);
                            DebugPlayful.LogErrorFormat("Platform {0} is facing the wrong way.", currentPlatform.name);
                            return false;
                        }
                    }

                    SpawnedObjectMeta spawnedPlatformMeta = HelperFunctions.EnsureComponent<SpawnedObjectMeta>(currentPlatform);
                    spawnedPlatformMeta.StartConnector = desiredAttachment.transform;
                    spawnedPlatformMeta.EndConnector = nextEdge != null ? nextEdge.transform : null;

                    // A throwing SubPlatformPlacer is logged, and the platform still counts as
                    // placed.
                    try
                    {
                        SubPlatformPlacer placer = currentPlatform.GetComponent<SubPlatformPlacer>();
                        if (placer != null)
                        {
                            placer.TryPlacement(null, desiredAttachment, nextEdge);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugPlayful.LogException(e);
                    }

                    if (wonkifier != null)
                    {
                        wonkifier.Wonkify(Wonkifier.WonkPhase.PostPlacement);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Puts one encounter instance on a placed platform. Prefabs with a SubObjectPlacer choose
        /// their own spot; the rest need SpawnConstraints and go into a random free cell region
        /// large enough for MinimumSpawnSize. A failed placement destroys the instance.
        /// DoGeneration ignores the result, so a failure just leaves that slot empty.
        /// </summary>
        private bool TryEncounterPlacement(GameObject platform, PrefabCard card)
        {
            if (platform == null)
            {
                return false;
            }

            var encounterPrefab = card.Prefab;
            if (encounterPrefab == null)
            {
                return false;
            }

            var objectPlacer = encounterPrefab.GetComponent<SubObjectPlacer>();
            if (objectPlacer != null)
            {
                var newCopy = Instantiate(encounterPrefab);
                var objectInstance = newCopy.GetComponent<SubObjectPlacer>();
                var metaInstance = HelperFunctions.EnsureComponent<SpawnedObjectMeta>(objectInstance);
                // Tags the copy with its card's slot; BuildDeck sets a socket on every card it
                // adds.
                metaInstance.Slot = card.Socket.Slot;
                CellClaimer.ClaimObject(objectInstance.gameObject, platform.GetComponent<PlatformCellContainer>());
                var wonkifier = objectInstance.GetComponent<Wonkifier>();
                if (wonkifier != null)
                {
                    wonkifier.Wonkify(Wonkifier.WonkPhase.PrePlacement);
                }

                // On success the platform's cells are claimed again from the object's placed
                // position.
                if (objectInstance.TryPlacement(platform))
                {
                    if (wonkifier != null)
                    {
                        wonkifier.Wonkify(Wonkifier.WonkPhase.PostPlacement);
                    }
                    CellClaimer.ClaimObject(objectInstance.gameObject, platform.GetComponent<PlatformCellContainer>());
                    return true;
                }
                
                Destroy(objectInstance.gameObject);
                return false;
            }

            var spawnConstraints = encounterPrefab.GetComponent<SpawnConstraints>();
            if (spawnConstraints == null)
            {
                DebugPlayful.LogError("TryEncounterPlacement - failed.  No SpawnConstraints for " + card.Prefab.name);
                return false;
            }

            ////////////////////////////////////////////////////////////////
            // Encounters (for now) just place things in free spots       //
            // on the platform.                                           //
            ////////////////////////////////////////////////////////////////
            var spawnMeta = platform.GetComponent<SpawnedObjectMeta>();
            if (spawnMeta == null)
            {
                return false;
            }

            var cellContainer = platform.GetComponent<PlatformCellContainer>();
            if (cellContainer == null)
            {
                return false;
            }

            // Lists free regions of at least MinimumSpawnSize in x and z that pass FilterCell; an
            // empty list skips the card.
            var spawnList = cellContainer.GenerateSpawnList(spawnConstraints.MinimumSpawnSize.x,
                spawnConstraints.MinimumSpawnSize.z,
                spawnConstraints.FilterCell);

            if (spawnList.Count == 0)
            {
                return false;
            }

            var spawnPoint = spawnList.RandomSample();
            if (spawnPoint == null)
            {
                return false;
            }

            var newEncounterCopy = Instantiate(encounterPrefab);
            var newSpawnConstraints = newEncounterCopy.GetComponent<SpawnConstraints>();

            var newMeta = HelperFunctions.EnsureComponent<SpawnedObjectMeta>(newEncounterCopy);
            newMeta.Slot = card.Socket.Slot;

            var encounterWonkifier = newEncounterCopy.GetComponent<Wonkifier>();
            if (encounterWonkifier != null)
            {
                encounterWonkifier.Wonkify(Wonkifier.WonkPhase.PrePlacement);
            }
            // Both the region fit and the box check must pass. Only then is the region claimed, so
            // later encounters on this platform skip it.
            if (newSpawnConstraints.PlaceInRegion(spawnPoint)
                && PlatformBox.IsSafe(newEncounterCopy, platform))
            {
                spawnPoint.Claim();
                CellClaimer.ClaimObject(newSpawnConstraints.gameObject, cellContainer);

                if (encounterWonkifier != null)
                {
                    encounterWonkifier.Wonkify(Wonkifier.WonkPhase.PostPlacement);
                }
                
                return true;
            }

            Destroy(newEncounterCopy);
            return false;
        }


        /// <summary>
        /// Carries a platform's encounter slot count from the counting pass to the distribution
        /// pass. It is added only to platforms that have both connectors.
        /// </summary>
        private class PlatformEncounterInfo : MonoBehaviour
        {
            public int EncounterCardCount;
        }

        /// <summary>
        /// Runs once per scene start. Sockets are loaded and lotteries built before
        /// Random.InitState, and the card counts, weight factors, edge rotations and placements
        /// come after it, so the Random calls made here follow the seed.
        /// </summary>
        private void DoGeneration()
        {
            // Without an assigned lookup, one is added to this object.
            if (_socketLookup == null)
            {
                _socketLookup = HelperFunctions.EnsureComponent<SocketLookup>(this);
            }

            _socketLookup.LoadSockets(_cardFolder);
            
            // A seed already stored in StaticData wins over the serialized one. Otherwise the
            // serialized seed is used, or a random one if it is 0, and it is stored so a reload
            // rebuilds with the same seed.
            var persistedData = StaticData.Get<PersistedGenerationData>();
            if (persistedData.SeedWasSelected)
            {
                _seed = persistedData.Seed;
            }
            else
            {
                if (_seed == 0)
                {
                    // Drawn before InitState, so this value itself does not depend on any earlier
                    // seed.
                    _seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
                }

                persistedData.SeedWasSelected = true;
                persistedData.Seed = _seed;
            }
            

            var platformCardLottery = _socketLookup.GetSetInfoLotteryForCategories(_platformCategories, (socket =>
            {
                return socket.Platforms;
            }));
            var jumpCardLottery = _socketLookup.GetSetInfoLotteryForCategories(_jumpCategories, (socket =>
            {
                return socket.Jumps;
            }));
            var encounterCardLottery = _socketLookup.GetSetInfoLotteryForCategories(_encounterCategories, (socket =>
            {
                return socket.PlacementItems;
            }));

            if (persistedData.SocketFilterList.Count > 0)
            {
                platformCardLottery.Filter((info) =>
                {
                    return persistedData.SocketFilterList.Contains(info.Socket.name);
                });
                encounterCardLottery.Filter((info) =>
                {
                    return persistedData.SocketFilterList.Contains(info.Socket.name);
                });
            }

            UnityEngine.Random.InitState(_seed);

            DoGenerationOp((op) =>
            {
                op.OnGenerationBegin(this);
            });
            
            
            // Draw platform cards.
            int platformCardCount = UnityEngine.Random.Range(_minCardsPerLevel, _maxCardsPerLevel + 1);

            var platformDeck = BuildDeck(platformCardLottery, platformCardCount);

            // Draw jump cards
            int jumpCardCount = Mathf.RoundToInt(UnityEngine.Random.Range(_minJumpRatio, _maxJumpRatio) * platformCardCount); 
            
            var jumpDeck = BuildDeck(jumpCardLottery, jumpCardCount);

            // Fill the remaining gaps with nulls.
            jumpDeck.AddCard(null, platformCardCount - jumpCardCount);

            // Both decks are shuffled here, so the null jump entries land between real jumps in
            // random order.
            platformDeck.Shuffle();
            jumpDeck.Shuffle();

            // Inserted after the shuffle, so the end piece is not moved by it.
            platformDeck.InsertCard(0, new PrefabCard()
            {
                Prefab = _endLevelPiece,
            });
            platformCardCount = platformDeck.CardCount;

            _placedPlatforms = new List<GameObject>();
            
            var currentEdge = _startingEdge;
            DoGenerationOp((op) =>
            {
                op.OnSocketsSelected(this);
            });
            // A card is put back at most once, so the loop ends after at most twice the starting
            // number of draws.
            while (platformDeck.CardCount > 0)
            {
                var card = platformDeck.Draw();

                if (card == null)
                {
                    DebugPlayful.LogErrorFormat("Drew null card from platform deck!");
                    continue;
                }
                
                if (card.Prefab == null)
                {
                    if (card.Socket != null)
                    {
                        DebugPlayful.LogErrorFormat("NULL prefab in platform deck. Socket: {0}", card.Socket.name);
                    }
                    else
                    {
                        DebugPlayful.LogErrorFormat("NULL prefab in platform deck with null socket.");
                    }

                    continue;
                }

                SnapEdge nextEdge = null;
                bool placed = false;
                // Try to place our card several times
                for (int attemptIx = 0; attemptIx < _maxPlaceAttempts; ++attemptIx)
                {
                    var newPlatform = UnityEngine.Object.Instantiate(card.Prefab);
                    // Every attempt uses a fresh instance because PlaceSingle may destroy or move
                    // the one it is given. A failed attempt destroys its instance here, and
                    // nextEdge is reset, so a non-null nextEdge after the loop means the platform
                    // was placed with an exit to build on. A piece with no exit, such as an end
                    // piece, is placed with a null one.
                    if (PlaceSingle(newPlatform, currentEdge, false, out nextEdge))
                    {
                        _placedPlatforms.Add(newPlatform);
                        placed = true;
                        break;
                    }

                    nextEdge = null;
                    UnityEngine.Object.Destroy(newPlatform);
                }

                // If we were unable to place the platform, use some form of a fail-safe here.
                if (nextEdge != null)
                {
                    // The new platform's exit becomes the chain's edge. A placed piece with no
                    // exit, such as the end piece, skips both branches and leaves currentEdge
                    // unchanged.
                    currentEdge = nextEdge;
                            
                    // Place a jump if we can.
                    var nextJumpCard = jumpDeck.Draw();
                    // A padding null skips the jump. A jump is placed without the direction check
                    // and kept only if it has an exit; otherwise it is destroyed, and the next
                    // platform attaches to this platform's exit.
                    if (nextJumpCard != null && nextJumpCard.Prefab != null)
                    {
                        var nextJump = UnityEngine.Object.Instantiate(nextJumpCard.Prefab);
                        if (PlaceSingle(nextJump, currentEdge, true, out nextEdge) && nextEdge != null)
                        {
                            currentEdge = nextEdge;
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(nextJump);
                        }
                    }
                }
                
                else if (!placed && card.WasPlaceAttemptMade == false)
                {
                    // Reached only when every attempt failed and this card has not been retried. A
                    // second failure matches neither branch, and the card is dropped.
                    card.WasPlaceAttemptMade = true;
                    
                    // Add the card back, and hope we can fit it in later.
                    platformDeck.AddCard(card, 1);
                    
                    // Build a raised platform.
                    if (_failureRecoveryPlatform != null)
                    {
                        // The recovery platform is placed without the direction check and, if it
                        // has an exit, moves the chain on, so the returned card meets a different
                        // edge.
                        var newPlat = UnityEngine.Object.Instantiate(_failureRecoveryPlatform);
                        if (PlaceSingle(newPlat, currentEdge, true, out nextEdge) && nextEdge != null)
                        {
                            currentEdge = nextEdge;
                        }
                        else
                        {
                            DebugPlayful.LogErrorFormat("Failed to place platform {0} and the failure recovery object FAILED TO PLACE. D:", card.Prefab.name);
                            UnityEngine.Object.Destroy(newPlat);
                        }
                    }
                    else
                    {
                        DebugPlayful.LogErrorFormat("Failed to place platform {0} and we don't have a failure recovery object!", card.Prefab.name);
                    }
                }
            }

            // Counting pass: slots per platform are connector distance times
            // _cardsPerUnitTraveled, with fractions carried to later platforms. Platforms lacking
            // a start or end connector, such as the end piece, get no slots.
            int encounterCardCount = 0;
            float carryOverOpenSpaceCards = 0.0f;

            // Evaluate how many encounter cards we should be using per platform and now many there are in total.
            for (int platformIx = 0; platformIx < _placedPlatforms.Count; platformIx++)
            {
                var platform = _placedPlatforms[platformIx];
                if (platform == null)
                {
                    continue;
                }
                
                var metaInfo = platform.GetComponent<SpawnedObjectMeta>();
                if (metaInfo == null
                || metaInfo.StartConnector == null
                || metaInfo.EndConnector == null)
                {
                    continue;
                }

                var distance = (metaInfo.EndConnector.position - metaInfo.StartConnector.position).magnitude;

                var totalCardsToPlace = distance * _cardsPerUnitTraveled;
                carryOverOpenSpaceCards += totalCardsToPlace;

                int evalCount;
                // A platform whose carried total stays under one still gets one slot, and the
                // fraction is kept. At 0.1 per unit, 25 units give 2.5, so 2 slots with 0.5
                // carried; a following 3-unit platform makes 0.8, so 1 slot with 0.8 still
                // carried.
                if (carryOverOpenSpaceCards >= 1)
                {
                    evalCount = (int) carryOverOpenSpaceCards;
                    carryOverOpenSpaceCards -= evalCount;
                }
                else
                {
                    evalCount = 1;
                }

                encounterCardCount += evalCount;

                var platformInfo = platform.EnsureComponent<PlatformEncounterInfo>();
                platformInfo.EncounterCardCount = evalCount;
            }

            // With 10 slots and a ratio of 0.3, 3 slots stay empty and 7 real cards are requested.
            int openEncounterCards = Mathf.RoundToInt(encounterCardCount * UnityEngine.Random.Range(_minEncounterSpaceRatio, _maxEncounterSpaceRatio));

            // The requested real cards and the null empties are shuffled together, so each slot
            // drawn below is filled or left empty at random.
            var encounterDeck = BuildDeck(encounterCardLottery, encounterCardCount - openEncounterCards );
            encounterDeck.AddCard(null, openEncounterCards);
            encounterDeck.Shuffle();
            
            // Distribute encounter cards across the platforms.
            for (int platformIx = 0; platformIx < _placedPlatforms.Count; ++platformIx)
            {
                var toObject = _placedPlatforms[platformIx];
                if (toObject == null)
                {
                    continue;
                }

                // Platforms skipped by the counting pass have no PlatformEncounterInfo and receive
                // nothing.
                var encounterInfo = toObject.GetComponent<PlatformEncounterInfo>();
                if (encounterInfo == null)
                {
                    continue;
                }
                
                // Place encounter cards on them.
                for (int platformCardIx = 0, encounterCardsOnPlatform = encounterInfo.EncounterCardCount; platformCardIx < encounterCardsOnPlatform; ++platformCardIx)
                {
                    // Draws exactly the platform's slot count; a null card leaves that slot empty.
                    var card = encounterDeck.Draw();
                    if (card == null || card.Prefab == null)
                    {
                        continue;
                    }
                    
                    TryEncounterPlacement(toObject, card);
                }
            }
            
            // Ops hear that platforms are finished only after encounters are placed, then the end
            // of generation.
            DoGenerationOp((op) =>
            {
                op.OnPlatformsFinished(this);
            });


            DoGenerationOp((op) =>
            {
                op.OnGenerationEnd(this);
            });
        }

        /// <summary>
        /// Generation runs once, when the component starts.
        /// </summary>
        private void Start()
        {
            DoGeneration();
        }

        private void Update()
        {
            // Debug key: clears the stored seed and filter and reloads the persistent level, so
            // the next run uses the serialized seed, or a new random one if that is 0.
            if (UnityEngine.Input.GetKeyDown(KeyCode.G))
            {
                StaticData.Clear<PersistedGenerationData>();
                GameHook.Instance.LoadScene(GameScenesInterface.PersistentLevelName, GameHook.LoadType.Reload);
            }
        }

        /// <summary>
        /// Rotates a platform so that it's attachment edge is aligned with another edge, and each edge
        /// is equidistant on all axes.
        /// </summary>
        private bool SnapPlatform(GameObject go, SnapEdge myEdge, SnapEdge otherEdge, float radiusInset = 1.0f)
        {
            if (go == null || myEdge == null || otherEdge == null)
            {
                DebugPlayful.LogErrorFormat("Missing one: Go ({0}), myEdge ({1}), or otherEdge ({2})", go, myEdge,
                    otherEdge);
                return false;
            }

            // One random rotation of otherEdge, limited to _rotationArcConstraint around
            // _forwardDirection, decides both how the platform turns and which way the edges are
            // pushed apart.
            var randomRotation = otherEdge.GetRotation(UnityEngine.Random.value, _forwardDirection, _rotationArcConstraint);

            // A fixed edge meeting an arc edge is rejected when the arc it faces does not fit
            // within its own arc.
            if (myEdge.CanBeRotated == false
                && otherEdge.SnapType == SnapEdge.Type.Arc
                && !myEdge.IsOtherArcWithinOurArc(-otherEdge.transform.forward, otherEdge.ArcDegrees))
            {
                DebugPlayful.LogErrorFormat("Can't snap the edge on {0} because it can't be rotated and it's not in arc range.", go.name);
                return false;
            }

            // If we can rotate our edge, spin it to face the rotation we desire.
            if (myEdge.CanBeRotated)
            {
                var edgeRotation = myEdge.GetRotation(UnityEngine.Random.value, _forwardDirection, _rotationArcConstraint);
                // Factors the chosen edge rotation out of the platform's rotation, then turns it
                // to randomRotation plus a half turn about up, so the edge faces back toward
                // otherEdge.
                var inverseAdjustment = Quaternion.Inverse(edgeRotation) * go.transform.rotation;

                // Spin towards our attachment edge
                go.transform.rotation = randomRotation * Quaternion.AngleAxis(180.0f, Vector3.up) * inverseAdjustment;
            }
            // Then, move our attachment edge so that it will snap to the other edge.
            otherEdge.CalculateArc(out var otherPos, out var otherRot, out var cubeRotOther, out var otherRadius);
            myEdge.CalculateArc(out var myPos, out var myRot, out var cubeRotMine, out var myRadius);
            
            var snapDir = randomRotation * Vector3.back;
            // A fixed edge cannot turn, so the push direction is limited to what that edge allows.
            if (myEdge.CanBeRotated == false)
            {
                snapDir = myEdge.ConstrainDirection(randomRotation * Vector3.back);
            }
            
            // Each edge's arc centre is pushed out by its own radius in opposite directions along
            // snapDir, and the platform is moved by the gap so the two points meet.
            myPos += snapDir * myRadius;
            otherPos -= snapDir * otherRadius;

            go.transform.position += otherPos - myPos;
            
            var registeredBoxes = go.GetComponentsInChildren<PlatformBox>();

            var volume = myEdge.CubeRadius + otherEdge.CubeRadius;
            if (volume.x > 0)
            {
                volume.x -= radiusInset;
            }
            if (volume.y > 0)
            {
                volume.y -= radiusInset;
            }
            if (volume.z > 0)
            {
                volume.z -= radiusInset;
            }

            // Any box that intersects other geometry rejects the placement; the platform stays
            // where it was moved, for the caller to destroy.
            for (int geoIx = 0; geoIx < registeredBoxes.Length; ++geoIx)
            {
                var geo = registeredBoxes[geoIx];

                if (!geo.IsSafe(_boxSizeInset))
                {
                    DebugPlayful.LogErrorFormat("Box {0} on {1} intersected other geometry.", geo.name, go.name);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Picks the edges we care about on our platform.
        /// </summary>
        private bool PickEdges(GameObject go,
            SnapEdge toAttach,
            out SnapEdge desiredAttachment,
            out SnapEdge endDirection)
        {
            var toAttachDir = _forwardDirection;

            // At least two edges are needed: one to enter by and one to leave by.
            var edges = go.GetComponentsInChildren<SnapEdge>();
            if (edges.Length < 2)
            {
                DebugPlayful.LogErrorFormat("Not enough edges on {0}", go);
                desiredAttachment = null;
                endDirection = null;
                return false;
            }

            // Entrances must accept toAttach and allow entry; one of them is picked at random.
            var possibleAttachments = new List<SnapEdge>();
            for (int edgeIx = 0; edgeIx < edges.Length; ++edgeIx)
            {
                var edge = edges[edgeIx];
                if (edge.CanSnapTo(toAttach) == false)
                {
                    continue;
                }

                if (edge.CanBeEntrance == false)
                {
                    continue;
                }
                
                possibleAttachments.Add(edge);
            }

            if (possibleAttachments.Count > 0)
            {
                desiredAttachment = possibleAttachments.RandomSample();
            }
            else
            {
                desiredAttachment = null;
                endDirection = null;
                DebugPlayful.LogErrorFormat("No valid edges edges on {0}", go);
                return false;
            }

            // Rotation of the entry edge relative to toAttach, turned half a turn about up so the
            // two face each other; it is passed to ConstrainDirection when scoring exits.
            var ourIdealExitRotation = Quaternion.Inverse(desiredAttachment.transform.rotation) * toAttach.transform.rotation * Quaternion.AngleAxis(180.0f, Vector3.up);

            var potentialExits = new List<SnapEdge>();
            endDirection = null;

            // Look for edges that we can snap to (arcs and straights) and are facing the right way.
            for (int edgeIx = 0; edgeIx < edges.Length; ++edgeIx)
            {
                var edge = edges[edgeIx];
                if (ReferenceEquals(edge, desiredAttachment))
                {
                    continue;
                }

                if (edge.CanBeExit == false)
                {
                    continue;
                }
                
                // With the default of -0.1, exits up to just past 90 degrees from forward still
                // count.
                if (Vector3.Dot(edge.ConstrainDirection(toAttachDir, ourIdealExitRotation), toAttachDir) > _minimumForwardDot)
                {
                    potentialExits.Add(edge);
                }
            }
            

            // With no forward exit, the last exit-capable edge in child order is used. With no
            // exit-capable edge at all, endDirection stays null and the method still succeeds,
            // giving a piece with no exit.
            if (potentialExits.Count == 0)
            {
                for (int edgeIx = 0; edgeIx < edges.Length; ++edgeIx)
                {
                    var edge = edges[edgeIx];
                    if (ReferenceEquals(edge, desiredAttachment))
                    {
                        continue;
                    }
                    if (edge.CanBeExit == false)
                    {
                        continue;
                    }
                    endDirection = edge;
                }
            }
            else
            {
                endDirection = potentialExits.RandomSample();
            }

            return true;
        }
    }
}
