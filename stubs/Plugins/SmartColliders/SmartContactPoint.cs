// Replaces SmartColliders' SmartContactPoint: the contact sent with OnSmartTrigger*/OnSmartCollision* messages.
using UnityEngine;

namespace CreativeSpore.SmartColliders
{
    public class SmartContactPoint
    {
        public Collider2D otherCollider;
    }
}
