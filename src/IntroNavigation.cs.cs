/*
 * Intro scene controller. On start it removes the loading screen and sets maxIntroPages to the
 * number of animations in the intro skeleton. ExitIntro loads the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class IntroNavigation : MonoBehaviour {

    [SerializeField]
    SkeletonGraphic introSpine;
    public int maxIntroPages;
	public int currentIntroPage;
	public Button nextButton;

	void Start () {		
        MVCApplication.instance.scenesManager.RemoveLoading();
        
        maxIntroPages = introSpine.SkeletonData.Animations.Count;
    }
	
	public void ExitIntro() {
        MVCApplication.instance.scenesManager.LoadScene(Scenes.MainScene);
	}
}
