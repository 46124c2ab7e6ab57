/*
 * Makes an object bounce for a limited time and then removes the effect. Start records the local
 * position and scale, schedules the end after duration seconds and starts the bounce after a
 * random 0.1 to 0.8 second delay. The iTween ping-pong loops squash and lift the object until
 * DestroyBouncy removes them and restores the recorded values.
 */
using UnityEngine;

public class BouncyObject : MonoBehaviour
{
    public float duration = 5.5f;

    Vector3 originalPosition;
    Vector3 originalScale;

    void Start()
    {
        GetOriginalValues();
        this.ExecuteDelayed(DestroyBouncy, duration);
        this.ExecuteDelayed(Bounce, GetRandomDelay());
    }

    void Bounce()
    {
        // GetRandomBounce is called twice, so x comes from one draw (0.8 to 0.9) and y from
        // another (1.15 to 1.25), giving a narrower, taller stretch on each 0.4 second swing.
        iTween.ScaleTo(gameObject, iTween.Hash("x", GetRandomBounce().x, "y", GetRandomBounce().y, "easeType", iTween.EaseType.easeInSine, "time", 0.4f, "loopType", iTween.LoopType.pingPong));
        iTween.MoveBy(gameObject, iTween.Hash("y", GetRandomJump(), "easeType", iTween.EaseType.easeOutSine, "time", 0.4f, "loopType", iTween.LoopType.pingPong));
    }

    Vector2 GetRandomBounce()
    {
        float x = UnityEngine.Random.Range(0.8f, 0.9f);
        float y = UnityEngine.Random.Range(1.15f, 1.25f);
        return new Vector2(x, y);
    }

    float GetRandomJump()
    {
        return UnityEngine.Random.Range(2.5f, 3.5f);
    }

    float GetRandomDelay()
    {
        return UnityEngine.Random.Range(0.1f, 0.8f);
    }

    public void GetOriginalValues()
    {
        this.originalPosition = gameObject.transform.localPosition;
        this.originalScale = gameObject.transform.localScale;
    }

    public void SetOriginalValues()
    {
        gameObject.transform.localPosition = this.originalPosition;
        gameObject.transform.localScale = this.originalScale;
    }

    void DestroyBouncy()
    {
        // Destory iTweens
        iTween[] tweens = GetComponents<iTween>();
        for (int i = 0; i < tweens.Length; i++)
        {
            Destroy(tweens[i]);
        }
        // Stopping the tweens leaves the object mid-motion, so the recorded local position and
        // scale are written back before this component removes itself, leaving the GameObject in
        // place.
        SetOriginalValues();
        // Destroy ourselfves
        Destroy(this);
    }
}
