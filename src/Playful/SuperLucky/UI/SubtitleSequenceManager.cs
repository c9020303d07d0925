/*
 * Instance always returns null and both methods do nothing, so nothing here shows or hides
 * subtitles.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Ui
{
    public class SubtitleSequenceManager : MonoBehaviour
    {
        public static SubtitleSequenceManager Instance { get { return null; } }

        public void UpdateSubtitle(string name)
        {
        
        }
    
        public void EndSubtitles()
        {
           
        }
    }
}
