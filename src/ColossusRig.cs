/*
 * Plays a spawn intro for a monster's visual rig and then applies an optional hover-dive offset,
 * each as a local position offset computed in LateUpdate. Start reads the parent Fighter, treats a
 * positive hover as a flyer, and sizes the effect from the local Y scale. It holds the fighter
 * stunned and invulnerable for the whole intro. A flyer swoops in from above and behind. Any other
 * rig waits below ground, shakes, then rises. Each intro fires Impact once, and Impact is skipped
 * when no Fighter was found.
 */
using UnityEngine;
namespace SelvaNex{
public class ColossusRig:MonoBehaviour{
    public float hover,dive;
    float cur,introDur=-1,introT;
    Fighter f;float height;bool flyer,risen,landed;
    /// <summary>
    /// height is at least 2, so a Y scale of 1 gives max(2, 2.2) = 2.2; the timers are only ever
    /// raised, never shortened.
    /// </summary>
    void Start(){f=GetComponentInParent<Fighter>();flyer=hover>0;float s=transform.localScale.y;height=Mathf.Max(2,s*2.2f);introDur=flyer?4.4f:3.6f;
        if(f!=null){if(f.stunTimer<introDur)f.stunTimer=introDur;if(f.invuln<introDur)f.invuln=introDur;}}
    void LateUpdate(){bool intro=introDur>0&&introT<introDur;if(hover<=0&&!intro)return;var off=Vector3.zero;
        // cur moves toward dive at 2.6 per second when rising and 0.9 when falling, so going from
        // 0 to 1 takes about 0.38 s and the way back about 1.1 s.
        if(hover>0){cur=Mathf.MoveTowards(cur,dive,Time.deltaTime*(dive>cur?2.6f:0.9f));off+=Vector3.down*hover*Mathf.SmoothStep(0,1,cur);}
        if(intro){introT+=Time.deltaTime;float t=Mathf.Clamp01(introT/introDur);
            // The ease-out e = 1-(1-t)^3 starts the offset at (0, 2.5h, -3h); at t = 0.5, e =
            // 0.875, so only 12.5% of that offset remains.
            if(flyer){float e=1-Mathf.Pow(1-t,3);off+=new Vector3(Mathf.Sin(t*2.2f)*height*.6f*(1-e),height*2.5f*(1-e),-height*3*(1-e));
                if(t>=1&&!landed){landed=true;Impact(false);}}
            else{ // from underground
                float vnt=.42f;
                if(t<.28f) off+=Vector3.down*height*vnt*(1+Mathf.Sin(introT*2)*.02f);
                else if(t<.45f){float q=(t-.28f)/.17f;off+=Vector3.down*height*vnt+new Vector3(Mathf.Sin(introT*47),0,Mathf.Cos(introT*39))*height*.012f*q;}
                else{if(!risen){risen=true;Impact(true);}float e=Mathf.SmoothStep(0,1,(t-.45f)/.55f);off+=Vector3.down*height*vnt*(1-e)+new Vector3(Mathf.Sin(introT*31),0,0)*height*.006f*(1-e);}}
            // Without hover, this snaps to zero, and later frames return early at the top.
            if(t>=1&&hover<=0){transform.localPosition=Vector3.zero;return;}}
        transform.localPosition=off;}
    void Impact(bool wake){if(f==null)return;var p=f.transform.position;var c=f.monsterDef!=null?f.monsterDef.fx:Color.white;
        using(NetSync.Local()){Fx.Ring(p,1,Color.white,64,height*2.2f,.3f,.6f,.9f);Fx.Ring(p,1,c,64,height*1.6f,.2f,.5f,.8f);
            Fx.Burst(p+Vector3.up*height*.2f,wake?new Color(.55f,.48f,.4f):Color.white,40,height*.5f,height*.025f,1.4f,18,.8f);
            Fx.Shake(wake?1.4f:1.1f,wake?1.2f:.7f);Sfx.Play(wake?Snd.HeavyHit:Snd.Explode,1,wake?.45f:.6f);if(wake)Sfx.Play(Snd.Gong,.8f,.4f);}}
}}
