/*
 * Drives a set of ProjectileSpawners from short text scripts, one step per CommandDelay. Start
 * picks one or more strings from Sequences according to SequencerType. AddSequence parses each
 * picked string into an array of commands, where each command is a set of spawner indices.
 * AddSequence also stores a per-sequence cursor in a parallel list. Enable schedules
 * ProcessNextCommand to repeat. On each call it runs the current command of every picked sequence,
 * fires the completion trigger and loops or destroys at the end. It also advances the cursors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Playful.Core.Extensions;
using Playful.Unity.Config;
using Playful.Unity.Entities;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.EditorHelpers;

namespace Playful.Unity.ProjectileSystem
{
    /// <summary>
    /// Takes a sequence list of ProjectileSpawners
    /// </summary>
    public class ProjectileSpawnerSequencer : MonoBehaviour
    {
        /// <summary>
        /// Read only in Start, where it decides which Sequences strings are parsed into
        /// _singleSequenceString.
        /// </summary>
        public enum ProjectileSequencerType
        {
            PickOneRandom, //Select one of the sequences at random
            PickOneSpecify, //Select one of the sequences by its index
            PickMultipleRandom, //Select more than one of the sequences at random, will always be a random copy even if its already in there
            PickMultipleSpecify, //Select more than one of the sequences by its index
        }

        /// <summary>
        /// A space separates commands (steps) and a comma separates spawner indices within one
        /// step; ConvertStringToCommands and ConvertCommandsToString both rely on these.
        /// </summary>
        private static readonly string _sGroupDelimiter = " ";
        private static readonly string _sSubGroupDelimiter = ",";
        /// <summary>
        /// Parses to -1, which fails the spawner range check in ProcessNextCommand, so that step
        /// fires nothing and only uses up one CommandDelay.
        /// </summary>
        private static readonly string _sEmptyCommand = "x";

        public ProjectileSequencerType SequencerType;

        [Tooltip("Requires SequencerType == PickOneSpecify")]
        public int PickOneSpecifyIndex = 0;

        [Tooltip("Requires SequencerType == PickMultipleRandom")]
        public int PickMultipleRandomAmount = 1;

        [Tooltip("Requires SequencerType == PickMultipleSpecify")]
        public string PickMultipleSpecifyIndexes = string.Empty;

        [Tooltip("Sequence can specify comma-delimited Spawner indices to fire (e.g. \"1,2,3\" will fire Spawners 1, 2, and 3 in the above list) or \"x\" to issue a delay frame.")]
        public List<string> Sequences = new List<string>();

        /// <summary>
        /// Both the InvokeRepeating rate and the unit for each spawn delay; Enable reads it once
        /// when scheduling, so later edits do not change the step rate.
        /// </summary>
        [Tooltip("Delay between each command in the sequence")]
        public float CommandDelay = 0.25f;

        public bool StartEnabled = true;
        public bool LoopSequence = true;
        [Tooltip("Plays the sequence forward then backwards")]
        public bool PingPong = false;

        /// <summary>
        /// Checked only once a cursor has run past the end of its sequence, and it takes priority
        /// over LoopSequence.
        /// </summary>
        public bool DestroyAllAfterSequence = false;

        [SerializeField, Tooltip("If true, the shot index will reinitialize on enable allowing the sequence to start from the beginning.")]
        private bool _reinitializeOnEnable = false;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true), Tooltip("The sharedTrigger string to be sent")]
        private string _triggerToSendOnSequenceComplete;

        /// <summary>
        /// Compared as a squared distance to the active player; zero or negative means steps always
        /// run regardless of player position.
        /// </summary>
        public float TriggerRadius = 40f;

        public List<ProjectileSpawner> Spawners = new List<ProjectileSpawner>();

        /// <summary>
        /// Separate from MonoBehaviour.enabled; it only stops Enable from scheduling
        /// InvokeRepeating twice.
        /// </summary>
        private bool _enabled = false;

        /// <summary>
        /// One command array per picked sequence (after any PingPong mirroring); index i here
        /// matches index i in _innerSequenceIndices.
        /// </summary>
        private List<int[][]> _singleSequenceString = new List<int[][]>();
        /// <summary>
        /// Cursor into each sequence; it can pass the last index, which is how the end of a
        /// sequence is detected on the following step.
        /// </summary>
        private List<int> _innerSequenceIndices = new List<int>();

        private bool _isTriggered;

        public void ProcessNextCommand()
        {
            // This is the component's own enabled flag, so a disabled component keeps being
            // invoked but does nothing and its cursors do not advance.
            if (!enabled)
            {
                return;
            }

            if (GameConfiguration.Instance.DisableProjectileSpawners)
            {
                return;
            }

            var player = TypeRegistry.Resolve<IEntityManager>().GetActivePlayer();
            // For example with TriggerRadius 40 a player whose squared distance is 1600 or less
            // counts as in range; with no player and a positive radius nothing runs.
            _isTriggered = TriggerRadius <= 0 || (player != null && (transform.position - player.GetTransform().position).sqrMagnitude <= TriggerRadius * TriggerRadius);
            if (!_isTriggered)
            {
                return;
            }

            for (int i = 0; i < _singleSequenceString.Count; i++)
            {
                var singleSequenceString = _singleSequenceString[i].ToListForAOTCompile();

                // Sent when the cursor reaches the last command, before that command fires, so the
                // trigger precedes the final spawns by the same step.
                if(_innerSequenceIndices[i] == singleSequenceString.Count - 1)
                {
                    Events.SharedTrigger.Send(this,_triggerToSendOnSequenceComplete, gameObject);
                }
                else if (_innerSequenceIndices[i] >= singleSequenceString.Count)
                {
                    // Reached on the step after the last command; with neither option set the step
                    // fires nothing, and the cursor keeps growing so it stays past the end.
                    if (DestroyAllAfterSequence)
                    {
                        for (int j = 0; j < Spawners.Count; j++)
                        {
                            Destroy(Spawners[j].gameObject);
                        }

                        Destroy(gameObject);
                    }
                    else if (LoopSequence)
                    {
                        _innerSequenceIndices[i] = 0;
                    }
                }

                // For an empty sequence the cursor 0 is not below Count 0, so nothing fires.
                if (i < _innerSequenceIndices.Count && _innerSequenceIndices[i] < singleSequenceString.Count)
                {
                    List<int> idxsToSpawn = singleSequenceString[_innerSequenceIndices[i]].ToListForAOTCompile();
                    for (int j = 0; j < idxsToSpawn.Count; j++)
                    {
                        int idxToSpawn = idxsToSpawn[j];
                        if (idxToSpawn >= 0 && idxToSpawn < Spawners.Count)
                        {
                            // The delay is the distance to the next command that uses the same
                            // spawner, wrapping around. For example, "1 x 1,2" with delay 0.25:
                            // spawner 1 at step 0 gets 0.5, and spawner 2 at step 2 gets 0.75.
                            float spawnDelay = 0f;
                            bool doneCalc = false;
                            int currentIdx = _innerSequenceIndices[i];
                            while (!doneCalc)
                            {
                                currentIdx++;
                                if (currentIdx >= singleSequenceString.Count)
                                {
                                    currentIdx = 0;
                                }

                                spawnDelay += CommandDelay;

                                // The search wraps to the start even when LoopSequence is off, and
                                // stops at the latest when it returns to the current command.
                                bool idxContainsDelayedSpawn = Array.IndexOf(singleSequenceString[currentIdx], idxToSpawn) >= 0;
                                if (currentIdx == _innerSequenceIndices[i] || idxContainsDelayedSpawn)
                                {
                                    doneCalc = true;
                                }
                            }

                            Spawners[idxToSpawn].Spawn(spawnDelay);
                        }
                    }
                }

                // Always advanced, including after a loop reset to 0, so a looping sequence resets
                // to 0, fires command 0, and moves on to 1 in the same call.
                _innerSequenceIndices[i]++;
            }
        }

        /// <summary>
        /// On the first enable this runs before Start, when no sequences are loaded yet, so it only
        /// matters on later re-enables.
        /// </summary>
        private void OnEnable()
        {
            if (_reinitializeOnEnable)
            {
                for (int i = 0; i < _singleSequenceString.Count; i++)
                {
                     _innerSequenceIndices[i] = 0;
                }
            }
        }

        public void Enable()
        {
            if (_enabled)
            {
                return;
            }

            _enabled = true;
            // The first call runs immediately and then repeats every CommandDelay seconds; the
            // method is found by name, so renaming ProcessNextCommand breaks this.
            InvokeRepeating("ProcessNextCommand", 0f, CommandDelay);
        }

        /// <summary>
        /// With an empty Sequences list an empty string is used, giving a sequence with no
        /// commands; otherwise an index outside the list makes the list indexer throw.
        /// </summary>
        private void AddSequence(int sequenceNumber)
        {
            string sequence = string.Empty;
            if (Sequences.Count > 0)
            {
                sequence = Sequences[sequenceNumber];
            }

            AddSequence(sequence);
        }

        /// <summary>
        /// For example, "1,2 x 3" becomes [[1,2],[-1],[3]]; an empty string gives an empty list,
        /// and any token that is neither "x" nor an integer makes int.Parse throw.
        /// </summary>
        public static List<int[]> ConvertStringToCommands(string sequence)
        {
            return System.Array.ConvertAll(
                sequence.Split(_sGroupDelimiter.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries), delegate (string g) {
                    return System.Array.ConvertAll(
                        g.Split(_sSubGroupDelimiter.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries), delegate (string k) {
                            return k == _sEmptyCommand ? -1 : int.Parse(k);
                        }
                    );
                }
            ).ToListForAOTCompile();
        }
        
        /// <summary>
        /// Writes the commands in list order, so the first command comes first in the
        /// string.
        /// </summary>
        public static string ConvertCommandsToString(List<int[]> commands)
        {
            string sequence = string.Empty;

            for (int i = 0; i < commands.Count; i++)
            {
                int[] command = commands[i];
                for (int j = 0; j < command.Length; j++)
                {
                    int c = command[j];
                    sequence += c.ToString();

                    if (j < command.Length - 1)
                    {
                        sequence += _sSubGroupDelimiter.ToString();
                    }
                }

                // Only an empty array is written as "x"; a -1 entry is written as "-1", and both
                // parse back as [-1].
                if (command.Length == 0)
                {
                    sequence += _sEmptyCommand;
                }

                if (i < commands.Count - 1)
                {
                    sequence += _sGroupDelimiter.ToString();
                }
            }

            return sequence;
        }

        private void AddSequence(string sequence)
        {
            var singleSequenceString =  ConvertStringToCommands(sequence);
            // Appends the commands again in reverse, so "1 2 3" becomes 1 2 3 3 2 1; the end
            // command repeats and the same arrays are shared by both halves.
            if (PingPong)
            {
                var reversedCommands = new List<int[]>();
                foreach (int[] command in singleSequenceString)
                {
                    reversedCommands.Add(command);
                }
                reversedCommands.Reverse();

                foreach (int[] command in reversedCommands)
                {
                    singleSequenceString.Add(command);
                }
            }

            _singleSequenceString.Add(singleSequenceString.ToArray());
            // Keeps the two lists the same length; ProcessNextCommand indexes both with one i.
            _innerSequenceIndices.Add(0);
        }

        /// <summary>
        /// Runs once, after OnEnable, so sequences exist only from here on, before the first
        /// scheduled step.
        /// </summary>
        private void Start()
        {
            int start = 0;
            int seqNumber = 0;
            switch (SequencerType)
            {
                case (ProjectileSequencerType.PickOneSpecify):
                {
                    // An out-of-range index adds nothing, leaving the sequencer with no sequences
                    // to run.
                    if (PickOneSpecifyIndex >= 0 && PickOneSpecifyIndex < Sequences.Count)
                    {
                        AddSequence(PickOneSpecifyIndex);
                    }
                    break;
                }
                case (ProjectileSequencerType.PickOneRandom):
                {
                    // The integer Range excludes its upper bound, so the index is 0 to Count-1;
                    // for an empty list it is 0, which AddSequence treats as an empty sequence.
                    seqNumber = UnityEngine.Random.Range(0, Sequences.Count);
                    AddSequence(seqNumber);
                    break;
                }
                case (ProjectileSequencerType.PickMultipleRandom):
                {
                    // Each pick is independent, so the same sequence can be added more than once,
                    // each with its own cursor.
                    while (start < PickMultipleRandomAmount)
                    {
                        seqNumber = UnityEngine.Random.Range(0, Sequences.Count);
                        AddSequence(seqNumber);

                        start++;
                    }

                    break;
                }
                case (ProjectileSequencerType.PickMultipleSpecify):
                {
                    // Indices are space separated, for example "0 2"; no range check is made here,
                    // unlike PickOneSpecify.
                    int[] specifiedSeqNumbers = System.Array.ConvertAll (PickMultipleSpecifyIndexes.Split(_sGroupDelimiter.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries), int.Parse);
                    foreach (int specifiedSeqNum in specifiedSeqNumbers)
                    {
                         AddSequence(specifiedSeqNum);
                    }
                    break;
                }
            }

            //Mark all spawners as controlled by this sequencer
            for (int i = 0; i < Spawners.Count; i++)
            {
                Spawners[i].IsControlledBySequencer = true;
            }

            // With StartEnabled off, nothing runs until Enable is called externally.
            if (StartEnabled)
            {
                Enable();
            }
        }

        void OnValidate()
        {
            // Clamps negative values from the Inspector to zero.
            CommandDelay = Mathf.Max(0, CommandDelay);
        }

        void OnDrawGizmos()
        {
        }
    }
}
