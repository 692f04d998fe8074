/*
 * Presses menu buttons by touch. Every frame it checks each Button under each category of
 * Menu.menu against the two hand trigger colliders and invokes onClick when either hand is within
 * 0.02 units. A shared 0.25-second cooldown stops one touch from firing over and over.
 */
using UnityEngine;
using UnityEngine.UI;
using Pelrotro.Management;

namespace Pelrotro.Components
{
    public class ButtonInteractor : MonoBehaviour
    {
        void Start()
        {
            leftHand = GameObject.Find("LeftHandTriggerCollider");
            rightHand = GameObject.Find("RightHandTriggerCollider");
        }

        void Update()
        {
            // cooldown is static, so one press blocks every button on every instance for 0.25
            // seconds, e.g. a press at 10.0 s blocks until 10.25 s.
            if (Time.time < cooldown + 0.25f)
                return;

            foreach (Transform category in Menu.menu.transform)
            {
                Button[] buttons = category.GetComponentsInChildren<Button>();
                foreach (Button button in buttons)
                {
                    if (button != null)
                    {
                        if (Vector3.Distance(leftHand.transform.position, button.transform.position) < 0.02f ||
                            Vector3.Distance(rightHand.transform.position, button.transform.position) < 0.02f)
                        {
                            button.onClick.Invoke();
                            // The loop continues after a press, so other buttons touched in the
                            // same frame still fire before the cooldown takes effect.
                            cooldown = Time.time;
                        }
                    }
                }
            }
        }

        static float cooldown;
        static GameObject leftHand;
        static GameObject rightHand;
    }
}
