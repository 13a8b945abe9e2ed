/*
 * Spawns and animates a short-lived chain of voxel links from a source transform toward a fighter
 * or a fixed point. Spawn builds every link and the hook up front. LateUpdate then advances the
 * timer and calls UpdateLinks each frame. The object is destroyed when life runs out or the source
 * is gone.
 */
using UnityEngine;
namespace SelvaNex
{
    public class ShieldChain : MonoBehaviour
    {
        Transform from, hook;
        Fighter target;
        Vector3 end;
        float shoot, life, t;
        Transform[] links;
        const float Step=0.3f;
        public static void Spawn(Transform from,Fighter target,Vector3 end,Color c,float shoot,float life)
        {
            if(from==null||Application.isBatchMode)return;
            var go=new GameObject("CorrenteDoBastiao");var s=go.AddComponent<ShieldChain>();
            s.from=from;s.target=target;s.end=end;s.shoot=shoot;s.life=life;
            Vector3 finalTarget=target!=null?target.transform.position+Vector3.up*0.9f:end;
            // The link count is the distance divided by 0.3, rounded up, plus two, clamped to
            // 4..48. For example, 3 units gives 10 + 2 = 12 links.
            int n=Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(from.position,finalTarget)/Step)+2,4,48);s.links=new Transform[n];
            var silver=Color.Lerp(c,VoxelFactory.Hex("c8d0dc"),0.65f);
            var dark=Color.Lerp(silver,Color.black,0.4f);
            for(int i=0;i<n;i++)
            {
                var l=new GameObject("Elo").transform;l.SetParent(go.transform,false);
                VoxelFactory.Cube(l,Vector3.zero,new Vector3(0.10f,0.045f,0.26f),(i&1)==0?silver:dark,false,false,false,"v");s.links[i]=l;
            }
            s.hook=new GameObject("Gancho").transform;s.hook.SetParent(go.transform,false);
            VoxelFactory.Cube(s.hook,Vector3.zero,Vector3.one*0.17f,c,true,false,false,"v");s.UpdateLinks();
        }
        void LateUpdate()
        {
            t+=Time.deltaTime;if(t>=life||from==null){Destroy(gameObject);return;}UpdateLinks();
        }
        void UpdateLinks()
        {
            // If the target is null or dead, end keeps its last position.
            Vector3 b=from.position;if(target!=null&&target.IsAlive)end=target.transform.position+Vector3.up*0.9f;
            // The reach is the smaller of extension over shoot seconds and retraction over the
            // final 0.2 seconds. With shoot 0.5, life 2 and t 0.25, that is min(0.5, 1) = 0.5, so
            // the chain reaches halfway.
            float p=Mathf.Min(Mathf.Clamp01(t/Mathf.Max(.01f,shoot)),Mathf.Clamp01((life-t)/.2f));Vector3 e=Vector3.Lerp(b,end,p);
            Vector3 delta=e-b;float l=delta.magnitude;Quaternion r=l>.001f?Quaternion.LookRotation(delta/l):Quaternion.identity;
            for(int i=0;i<links.Length;i++)
            {
                // Links sit 0.3 apart at midpoints, and only those within the current length are
                // shown.
                float d=(i+.5f)*Step; bool show=d<l;
                if(links[i].gameObject.activeSelf!=show)links[i].gameObject.SetActive(show);
                if(!show)continue;
                // The sag is 0.22 at the middle, where sin(π/2) = 1, and zero at both ends.
                float f=d/l;Vector3 pos=b+delta*f+Vector3.down*Mathf.Sin(f*Mathf.PI)*.22f;
                links[i].SetPositionAndRotation(pos,r*Quaternion.Euler(0,0,(i&1)==0?0:90));
            }
            hook.position=e;hook.rotation=r*Quaternion.Euler(0,0,45);
        }
    }
}
