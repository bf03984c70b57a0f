/*
 * Draws an on-screen panel of two sliders, a toggle and four buttons, and feeds the same values to
 * three animators on each GUI call. The first animator gets UsingKnife false, the second true, and
 * the third true plus IsZombie, so their responses can be compared side by side. Afterwards each
 * animator's layer 1 is switched off while it sits in the idle knife state.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
	public class TestAnimazioni : MonoBehaviour {

	    public Animator anim1 ;
	    public Animator anim2 ;
	    public Animator anim3 ;

	    public float FrontBack;
	    public float RightLeft;

	    public bool staticChar;

	    /// <summary>
	    /// Hash of the full path of the idle knife state on the Attacks layer, computed once and
	    /// compared with each animator's current state.
	    /// </summary>
	    private static int idleKnifeState = Animator.StringToHash("Attacks.Idle knife");

	    void OnGUI() {

	        // A button returns true only for the GUI event in which it was clicked, so these flags
	        // are true for one call and false again on the next.
	        bool knifeAtk = false;
	        bool taunt01 = false;
	        bool triggerDeath = false;
	        bool respawn = false;

	        GUILayout.BeginArea(new Rect(10,10,100,500));

	        FrontBack = GUILayout.HorizontalSlider(FrontBack,-1,1);
	        RightLeft = GUILayout.HorizontalSlider(RightLeft,-1,1);

	        staticChar = GUILayout.Toggle(staticChar,"Static character");

	        knifeAtk = GUILayout.Button("Knife atk");
	        taunt01 = GUILayout.Button("Taunt 01");
	        triggerDeath = GUILayout.Button("Trigger death");
	        respawn = GUILayout.Button("Respawn");

	        GUILayout.EndArea();
	        
	        
	        anim1.SetBool("Dead", triggerDeath);

	        anim1.SetFloat("FrontBack", FrontBack);
	        anim1.SetFloat("RightLeft", RightLeft);

	        anim1.SetBool("UsingKnife", false);
	        anim1.SetBool("KnifeAtk1", knifeAtk);
	        anim1.SetBool("Static", staticChar);

	        anim1.SetBool("Taunt01", taunt01);

	        anim1.SetBool("Respawn", respawn);
	        
	        
	        anim2.SetBool("Dead", triggerDeath);

	        anim2.SetFloat("FrontBack", FrontBack);
	        anim2.SetFloat("RightLeft", RightLeft);

	        anim2.SetBool("UsingKnife", true);
	        anim2.SetBool("KnifeAtk1", knifeAtk);
	        anim2.SetBool("Static", staticChar);

	        anim2.SetBool("Taunt01", taunt01);

	        anim2.SetBool("Respawn", respawn);
	        
	        
	        anim3.SetBool("Dead", triggerDeath);

	        anim3.SetFloat("FrontBack", FrontBack);
	        anim3.SetFloat("RightLeft", RightLeft);

	        anim3.SetBool("UsingKnife", true);
	        anim3.SetBool("IsZombie", true);
	        anim3.SetBool("KnifeAtk1", knifeAtk);
	        anim3.SetBool("Static", staticChar);

	        anim3.SetBool("Taunt01", taunt01);

	        anim3.SetBool("Respawn", respawn);
	        
	        
	        // Layer 1 weight is zero while that layer plays idle knife and one otherwise, so the
	        // layer only overrides during its other states.
	        if(anim1.GetCurrentAnimatorStateInfo(1).nameHash == idleKnifeState) {
	            anim1.SetLayerWeight(1, 0f);
	        } else {
	            anim1.SetLayerWeight(1, 1f);
	        }
	        
	        if(anim2.GetCurrentAnimatorStateInfo(1).nameHash == idleKnifeState) {
	            anim2.SetLayerWeight(1, 0f);
	        } else {
	            anim2.SetLayerWeight(1, 1f);
	        }
	        
	        if(anim3.GetCurrentAnimatorStateInfo(1).nameHash == idleKnifeState) {
	            anim3.SetLayerWeight(1, 0f);
	        } else {
	            anim3.SetLayerWeight(1, 1f);
	        }
	    }
	}
}
