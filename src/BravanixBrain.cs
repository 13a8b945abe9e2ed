using UnityEngine;

namespace SelvaNex
{
    /// <summary>Cérebro do jogador: conduz o próprio char pelo teclado/câmera.</summary>
    public class BravanixBrain : IFighterBrain
    {
        public static bool Armed = true;
        readonly KeyboardBrain kb = new KeyboardBrain();

        public FighterCommand Tick(Fighter self)
        {
            var cmd = kb.Tick(self);
            if (!Armed)
            {
                cmd.basic = cmd.skill1 = cmd.skill2 = cmd.ult = false;
            }
            // Mira em 3ª pessoa: mira no ponto apontado se estiver à frente da câmera, senão na direção da câmera.
            var b = BravanixMode.I;
            if (KeyboardBrain.ActionCam && b != null && CameraRig.I != null && CameraRig.I.cam != null)
            {
                // Both vectors are flattened to the ground plane, so aim never tilts up or down.
                Vector3 look = Combat.Flat(CameraRig.I.cam.transform.forward).normalized, want = Combat.Flat(b.AimPoint(self) - self.transform.position);
                // The pointed spot is used only when it is over 1 unit away and roughly ahead of
                // the camera (dot above 0.3); otherwise aim follows the camera.
                if (want.sqrMagnitude > 1f && Vector3.Dot(want.normalized, look) > .3f) cmd.aim = want.normalized;
                else if (look.sqrMagnitude > .01f) cmd.aim = look;
            }
            return cmd;
        }
    }
}
