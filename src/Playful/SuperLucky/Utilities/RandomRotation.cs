/*
 * Holds rotation settings and the lists of target and backup transforms as plain data; the
 * component itself has no methods acting on them.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Playful.SuperLucky.Utilities
{
    public class RandomRotation : MonoBehaviour
    {
        public bool RotateChildren;
        public bool RotateY = true;
        public bool RotateX = false;
        public bool RotateZ = false;
        public bool HardAnglesOnly = false;
        public float HardAngle = 90;

        public List<Transform> ObjectsToRotate = new List<Transform>();
        private List<Transform> _backupObjects = new List<Transform>();

        public List<Transform> BackupObjects 
        { 
            get { return _backupObjects; } 
            set { _backupObjects = value; }
        } 
    }
}
