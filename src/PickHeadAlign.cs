using UnityEngine;

namespace SelvaNex
{
    // Gira a peça no próprio eixo Z para que fique alinhada ao lado direito do
    // modelo do personagem, depois que a animação já posicionou o pai.
    [DefaultExecutionOrder(1100)]
    public class PickHeadAlign : MonoBehaviour
    {
        public Transform root;
        private bool searched;

        private void LateUpdate()
        {
            Transform parent = transform.parent;
            if (parent == null) return;
            if (root == null)
            {
                // Procura a raiz do modelo uma única vez.
                if (searched) return;
                // The search happens once. If no Fighter or model is found, the piece is no longer
                // aligned until root is set from outside.
                searched = true;
                var f = GetComponentInParent<Fighter>();
                if (f != null && f.model != null) root = f.model.root;
                if (root == null) return;
            }
            // This is the direction perpendicular to the parent's forward and the model's right,
            // expressed in parent space. Only its XY part decides the roll.
            Vector3 axis = parent.InverseTransformDirection(Vector3.Cross(root.right, parent.forward));
            // When the parent's forward lines up with the model's right, the direction is
            // undefined, so the previous rotation is kept.
            if (axis.x * axis.x + axis.y * axis.y < 0.0001f) return;
            float ang = Mathf.Atan2(-axis.x, axis.y) * Mathf.Rad2Deg;
            transform.localRotation = Quaternion.Euler(0f, 0f, ang);
        }
    }
}
