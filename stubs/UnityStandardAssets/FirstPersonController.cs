// Stand-in for the engine's standard first-person controller asset (outside code): while enabled it
// moves its object by the Horizontal and Vertical axes, at walk speed.
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
    public class FirstPersonController : MonoBehaviour
    {
        public float m_WalkSpeed = 5f;

        private void Update()
        {
            Vector3 move = transform.forward * Input.GetAxis("Vertical") + transform.right * Input.GetAxis("Horizontal");
            move.y = 0f;
            if (move.sqrMagnitude > 1f)
            {
                move.Normalize();
            }

            transform.position += move * m_WalkSpeed * Time.deltaTime;
        }
    }
}
