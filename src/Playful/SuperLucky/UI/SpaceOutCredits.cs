/*
 * Lays out a credits tree of divisions, their titles and each title's names in one column at x 0.
 * Working down from the root, each element is placed a fixed gap below the element placed before
 * it.
 */
using UnityEngine;
using Playful.SuperLucky.Camera;

namespace Playful.SuperLucky.Ui
{
	public class SpaceOutCredits : MonoBehaviour
	{
        [SerializeField]
        private int spacingBetweenDivisionAndTitle = 68;
        [SerializeField]
        private int spacingBetweenTitleAndName = 16;
        [SerializeField]
        private int spacingBetweenNameAndTitle = 68;
        [SerializeField]
        private int spacingBetweenNameAndDivision = 102;
        [SerializeField]
        private int spacingBetweenNameAndName = 26;

        public void SpaceOutText()
        {
            Transform previousTransform = transform;
            transform.position = new Vector2(0, transform.position.y);
            for (var i = 0; i < transform.childCount; i++)
            {
                var division = transform.GetChild(i);

                if (previousTransform != null)
                {
                    // Every division, the first included, goes the division gap below the element
                    // placed before it, which for the first is the root; positions are world-space
                    // and z is set to 0.
                    division.position = new Vector2(0, previousTransform.position.y - spacingBetweenNameAndDivision);
                }
                previousTransform = division;

                for (var j = 0; j < division.childCount; j++)
                {
                    var title = division.GetChild(j);
                    if (j == 0)
                    {
                        title.position = new Vector2(0, previousTransform.position.y - spacingBetweenDivisionAndTitle);
                    }
                    else
                    {
                        title.position = new Vector2(0, previousTransform.position.y - spacingBetweenNameAndTitle);
                    }
                    previousTransform = title;

                    for (var k = 0; k < title.childCount; k++)
                    {
                        var name = title.GetChild(k);

                        if (k == 0)
                        {
                            // Example with the root at y 0: first division at -102, its first
                            // title at -170, first name at -186, second name at -212, next title
                            // at -280.
                            name.position = new Vector2(0, previousTransform.position.y - spacingBetweenTitleAndName);
                        }
                        else
                        {
                            name.position = new Vector2(0, previousTransform.position.y - spacingBetweenNameAndName);
                        }
                        previousTransform = name;
                    }
                }
            }
        }
    }
}
