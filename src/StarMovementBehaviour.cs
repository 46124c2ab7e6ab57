/*
 * Animates a star from its spawn point up to an object tagged IslandCeiling, then down to one
 * tagged IslandFloor, then after a one-second pause to the upper HUD's star counter. At the HUD it
 * plays an effect, refreshes the stars and plays a sound, then destroys itself. Each leg is a
 * coroutine that starts the next one, and SendStarToHud can jump straight to the last leg.
 * Disabling the object stops the chain and destroys the star, so the HUD update is skipped in that
 * case.
 */
using UnityEngine;
using System.Collections;

public class StarMovementBehaviour : MVCElement
{
    GameObject endPosition;
    
    void OnDisable()
    {
        StopAllCoroutines();
        Destroy(gameObject);
    }

	// Use this for initialization
	void Start ()
    {
        var island = app.model.IslandsModel.PlayerIsland.gameObject;

        // The world position is kept while the star moves under the player island.
        transform.SetParent(island.transform, true);

        var canvasSorter = GetComponent<Canvas>();
        canvasSorter.overrideSorting = true;
        // Sorting is overridden so the star draws at order 600 above other canvases.
        canvasSorter.sortingOrder = 600;

        endPosition = app.hudManager.upperHUDHandler.starEndPosition;
        transform.localScale = Vector3.one;

        if (gameObject != null) StartCoroutine(Co_MoveToIslandCeiling());
	}
	
    IEnumerator Co_MoveToIslandCeiling()
    {
        const string CEILING_TAG = "IslandCeiling";
        var islandCeiling = GameObject.FindWithTag(CEILING_TAG);

        float oneSecondTimer = 0f;
        Vector3 currentPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        Vector3 finalPosition = islandCeiling.transform.position;

        float xPos = transform.position.x;

        while (oneSecondTimer < 1.0f)
        {
            // The 1.5 factor makes each of the first two legs last about two thirds of a second;
            // clamping at 1 makes the final frame land exactly on the target.
            oneSecondTimer += Time.deltaTime * 1.5f;
            if (oneSecondTimer > 1.0f) oneSecondTimer = 1.0f;
            // Height eases out, while x moves linearly toward the ceiling's x as read each frame
            // and z snaps to the ceiling's z.
            float yPos = OutCubic(oneSecondTimer, currentPosition.y, finalPosition.y - currentPosition.y, 1.0f);
            float newXPos = Mathf.Lerp(xPos, islandCeiling.transform.position.x, oneSecondTimer);

            transform.position = new Vector3(newXPos, yPos, islandCeiling.transform.position.z);
            yield return null;
        }

        if (gameObject != null) StartCoroutine(Co_MoveToIslandFloor());
    }
    IEnumerator Co_MoveToIslandFloor()
    {
        const string FLOOR_TAG = "IslandFloor";
        var islandFloor = GameObject.FindWithTag(FLOOR_TAG);

        float oneSecondTimer = 0f;
        Vector3 currentPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        Vector3 finalPosition = islandFloor.transform.position;
        
        float xPos = transform.position.x;

        while (oneSecondTimer < 1.0f)
        {
            oneSecondTimer += Time.deltaTime * 1.5f;
            if (oneSecondTimer > 1.0f) oneSecondTimer = 1.0f;
            // Height eases in, so the star speeds up toward the floor.
            float yPos = InCubic(oneSecondTimer, currentPosition.y, finalPosition.y - currentPosition.y, 1.0f);
            float newXPos = Mathf.Lerp(xPos, islandFloor.transform.position.x, oneSecondTimer);

            transform.position = new Vector3(newXPos, yPos, transform.position.z);
            yield return null;
        }

        yield return new WaitForSeconds(1.0f);
        if(gameObject != null) StartCoroutine(Co_MoveToStarHud());
   
    }

    IEnumerator Co_MoveToStarHud()
    {
        const string STAR_HUD_TAG = "starHud";
        var starHud = GameObject.FindWithTag(STAR_HUD_TAG);

        float oneSecondTimer = 0f;
        Vector3 currentPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        // The y target is read once from endPosition, while the x target follows the
        // starHud-tagged object each frame.
        Vector3 finalPosition = endPosition.transform.position;

        float xPos = transform.position.x;
        float yPos = transform.position.y;
        float zPos = transform.position.z;
        
        while (oneSecondTimer < 1.0f)
        {
            // At seven times speed this leg takes about a seventh of a second.
            oneSecondTimer += Time.deltaTime * 7.0f;
            if (oneSecondTimer > 1.0f) oneSecondTimer = 1.0f;
             yPos = FastEasing(oneSecondTimer, currentPosition.y, finalPosition.y - currentPosition.y, 1.0f);

            xPos = Mathf.Lerp(currentPosition.x, starHud.transform.position.x, oneSecondTimer);

            transform.position = new Vector3(xPos, yPos, transform.position.z);
            yield return null;
        }

        app.hudManager.sceneFXManager.PlayFXOnScene("GainStar");
        app.hudManager.upperHUDHandler.UpdateStars();
        SoundManager.instance.PlaySoundEffect("Build_StarHud");
        Destroy(gameObject);
    }

    private float OutCubic(float t, float b, float c, float d)
    {
        t = t / d;

        float tSquared = t * t;
        float tCubed = tSquared * t;
        // Equal to b + c × (1 − (1 − t)³); at t = 0.5 it gives b + 0.875c.
        return b + c * (tCubed + -3.0f * tSquared + 3.0f * t);
    }

    private float InCubic(float t, float b, float c, float d)
    {
        t = t / d;
        // At t = 0.5 this gives b + 0.125c.
        return b + c * (t * t * t);
    }

    private float FastEasing(float t, float b, float c, float d)
    {
        t = t / d;

        // Plain linear interpolation.
        return b + c * t;
    }

    public void SendStarToHud()
    {
        // Stops whichever leg is running, including the pause, so the star flies to the HUD from
        // where it is now.
        StopAllCoroutines();
        StartCoroutine(Co_MoveToStarHud());
    }
}
