/*
 * Drives the deck, balloon, multiplier and cannon-ball Spine skeletons through the game's spin,
 * build, attack and steal modes, and animates the cannon shot. Most mode methods call
 * SetDeckAnimation to replace track 0 on both deck and balloon with one clip, then
 * AddDeckAnimation to queue a looping idle after it. An attack begins with SetDeckToAttackMode or
 * LoadPowerShot. A SetCannonRotationFor... call then starts two coroutines at once: one turns
 * cannonBone and sends the shoot notices, the other flies the ball and sends the hit and
 * end-of-attack notices. ResetCannonBall readies the ball and cannon for the next shot.
 */
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using Spine.Unity.Examples;
using UnityEngine;

public class DeckView : MVCElement
{
    #region "MEMBERS"
    public SkeletonAnimation balloonSpine;
    public SkeletonAnimation deckSpine;
    public SkeletonAnimation multiplierSpine;
    public SkeletonGraphic cannonBallSpine;
    /// <summary>
    /// The coroutines tween this bone's Rotation to aim the cannon, and PlayCannonShootFX reads its
    /// world position and rotation to place the shot particle.
    /// </summary>
    [SerializeField] public Bone cannonBone;
    public FXManager deckFX;

    public Vector3 deckOriginalPosition;
    public List<UnityEngine.Animation> deckAnimations;

    public GameObject petSpot;

    /// <summary>
    /// Selects the power-shot firing clip in SetCannonToShoot and is read again in the shield
    /// coroutine; SetPowerShotFalse clears it.
    /// </summary>
    public bool isOnPowerShotMode = false;

    /// <summary>
    /// Wraps the same cannonBallSpine field, so the methods below use both names for one object.
    /// </summary>
    public SkeletonGraphic CannonBallSpine
    {
        get
        {
            return cannonBallSpine;
        }
        set
        {
            cannonBallSpine = value;
        }
    }

    #endregion


    /// <summary>
    /// Resets the ball to its idle clip, then plays either the normal or the power-shot firing clip
    /// on deck and balloon, with cannon_idle queued to loop after either one.
    /// </summary>
    public void SetCannonToShoot(){
        CannonBallSpine.Initialize(false);
        CannonBallSpine.AnimationState.SetAnimation(0, "cannonBall_idle", false);

        if (isOnPowerShotMode)
        {
            SetDeckAnimation(0, "cannon_shoot_powerShot", false);
            // The flag is not cleared within this call; SetPowerShotFalse is handed to
            // ExecuteDelayed with 2.5f instead.
            this.ExecuteDelayed(() => SetPowerShotFalse(), 2.5f);
        }
        else
        {
            SetDeckAnimation(0, "cannon_shoot", false);
        }
        
        AddDeckAnimation(0, "cannon_idle", true, 0);
    }

    private void SetPowerShotFalse()
    {
        isOnPowerShotMode = false;
    }

    /// <summary>
    /// Places the CannonShoot particle at cannonBone's world position, computed against deckSpine's
    /// transform, and turns it about Z by the bone's Rotation, so the effect follows the current
    /// aim. The PowerShotReady particles that LoadPowerShot starts are stopped here, so they end
    /// when the shot fires.
    /// </summary>
    void PlayCannonShootFX(){
        RectTransform _the3DParticle = deckFX.GetFXByName ("CannonShoot").particleOnScene.GetComponent<RectTransform> ();
        _the3DParticle.position = cannonBone.GetWorldPosition(deckSpine.transform);
        _the3DParticle.localRotation = Quaternion.Euler(0, 0, cannonBone.Rotation);
        deckFX.PlayFXOnScene ("CannonShoot");
        deckFX.StopAllParticles (deckFX.GetFXByName ("PowerShotReady").particleReference);
    }

    public void SetDeckToSpinIdle(){
        SoundManager.instance.TransitionAudioSnapshots("Default", SoundManager.instance.shortSnapshotTransitionTime, false);
        SetDeckAnimation(0, "spinButton_appear", false);
        AddDeckAnimation(0, "spinButton_idle", true, 0);
        SoundManager.instance.PlaySoundEffect("Play_TransitionSpinButtonAppear");
    }

    public void SetDeckToTravelBack(){
        SetDeckAnimation(0, "travel", false);
        AddDeckAnimation(0, "spinButton_idle", true, 0);
    }

    /// <summary>
    /// The ball skeleton is initialized before LoadCannon sets its load clip. The multiplier clip
    /// name is built from the current multiplier: a multiplier of 3 gives x3_to_disabled, and
    /// SetDeckBackFromAttack later plays the matching disabled_to_x3. The 2 passed to
    /// SetPetAnimation is the queue delay before the pet's Idle.
    /// </summary>
    public void SetDeckToAttackMode(){
        cannonBallSpine.Initialize(false);
        LoadCannon();
        app.view.petView.SetPetAnimation("Greet", 2);
        SetMultiplierAnimation(0, string.Format("x{0}_to_disabled", app.model.RouletteModel.currentMultiplier), false);
    }

    private void LoadCannon(){
        SetDeckAnimation(0, "cannon_appear", false);
        AddDeckAnimation(0, "cannon_idle", true, 0);
        SoundManager.instance.PlaySoundEffect(AudioNames.Attack_ButtonChangeToCannon.ToString());
        cannonBallSpine.gameObject.SetActive(true);
        CannonBallSpine.AnimationState.SetAnimation(0, "cannonBall_load", false);
    }

    /// <summary>
    /// Power-shot variant of LoadCannon: the deck loops the power-shot idle, and the two particle
    /// effects are handed to ExecuteDelayed with 1.2f and 1.8f so they start in that order.
    /// </summary>
    public void LoadPowerShot()
    {
        SetDeckAnimation(0, "cannon_load_powerShot", false);
        AddDeckAnimation(0, "cannon_idle_powerShot", true, 0);
        this.ExecuteDelayed<string>(deckFX.PlayFX, "PowerShotActive", 1.2f);
        this.ExecuteDelayed<string>(deckFX.PlayFX, "PowerShotReady", 1.8f);
        SoundManager.instance.PlaySoundEffect("Attack_PowerActivate");
        cannonBallSpine.gameObject.SetActive(true);
        CannonBallSpine.AnimationState.SetAnimation(0, "cannonBall_load_powerShot", false);
    }

    /// <summary>
    /// Reverses SetDeckToAttackMode: the cannon disappears, the spin idle is queued, and the
    /// multiplier goes from disabled back to x{n}.
    /// </summary>
    public void SetDeckBackFromAttack(){
        SoundManager.instance.PlaySoundEffect(AudioNames.Attack_TransitionBackToRoulette.ToString());
        SetDeckAnimation(0, "cannon_desappear", false);
        AddDeckAnimation(0, "spinButton_idle", true, 0);
        SetMultiplierAnimation(0, string.Format("disabled_to_x{0}", app.model.RouletteModel.currentMultiplier), false);
    }

    /// <summary>
    /// Only queues spinButton_idle after whatever deck and balloon are already playing; the current
    /// clip is not replaced.
    /// </summary>
    public void SetDeckToSpinMode(){
        AddDeckAnimation(0, "spinButton_idle", true, 0);
    }

    /// <summary>
    /// Reverses SetDeckToStealMode, turning the multiplier from disabled back to x{n}.
    /// </summary>
    public void SetDeckBackFromSteal(){
        SetDeckAnimation(0, "scope_desappear", false);
        AddDeckAnimation(0, "spinButton_idle", true, 0);
        SetMultiplierAnimation(0, string.Format("disabled_to_x{0}", app.model.RouletteModel.currentMultiplier), false);
    }

    public void SetDeckToBuildMode(){
        SetDeckAnimation(0, "buildButton_appear", false);
        AddDeckAnimation(0, "buildButton_idle", true, 0);
        app.view.rouletteView.skyAnimator.SetTrigger("moveSkyToBuild");
    }

    public void SetDeckToSpinFromBuildMode(){
        SetDeckAnimation(0, "buildButton_desappear", false);
        AddDeckAnimation(0, "spinButton_idle", true, 0);
    }

    /// <summary>
    /// Sets the build idle loop directly, with no appear clip, and hides the pet.
    /// </summary>
    public void SetDeckToBuildIdle()
    {
        SetDeckAnimation(0, "buildButton_idle", true);
        app.view.petView.DeactivatePet();

    }

    /// <summary>
    /// Unlike the other mode changes, no idle loop is queued after scope_appear.
    /// </summary>
    public void SetDeckToStealMode(){
        SetDeckAnimation(0, "scope_appear", false);
        app.view.petView.SetPetPreStealAnimation();
        SoundManager.instance.PlaySoundEffect(AudioNames.Steal_ButtonChangeToScope.ToString());
        SetMultiplierAnimation(0, string.Format("x{0}_to_disabled", app.model.RouletteModel.currentMultiplier), false);
    }

    /// <summary>
    /// Hides the ball, then runs aiming and flight as two parallel coroutines. Which of them
    /// finishes first depends on Constants.AttackAnimations.waitTimeToShootCannonBall measured
    /// against the roughly one-second turn.
    /// </summary>
    public void SetCannonRotationForDamagingBuilding(float rotation, Vector3 cannonBallFinalPosition){
        cannonBallSpine.gameObject.SetActive(false);
        StartCoroutine(Co_SetCannonRotationForDamagingBuilding(rotation));
        StartCoroutine(Co_MoveCannonBallForDamagingBuilding(cannonBallFinalPosition));
    }

    /// <summary>
    /// Turns the cannon back to rotation 0 and flies the ball toward the attacked island's
    /// position.
    /// </summary>
    public void SetCannonRotationForHittingShield(float rotation, Vector3 cannonBallFinalPosition)
    {
        cannonBallSpine.gameObject.SetActive(false);
        StartCoroutine(Co_SetCannonRotationForHittingShield(0));
        StartCoroutine(Co_MoveCannonBallForHittingShield(app.model.IslandsModel.AttackIsland.transform.position));
    }

    /// <summary>
    /// Tweens cannonBone.Rotation linearly from its current value to newRotation. The timer grows
    /// by deltaTime each frame and is clamped at 1, so the turn lasts about one second and ends
    /// exactly on newRotation before ShootToDamage sends its notices.
    /// </summary>
    IEnumerator Co_SetCannonRotationForDamagingBuilding(float newRotation){
        float _initialRotation = cannonBone.Rotation;
        float _oneSecondTimer = 0f;
        SoundManager.instance.PlaySoundEffect(AudioNames.Attack_CannonRotate.ToString());
        while (_oneSecondTimer < 1.0f)
        {
            _oneSecondTimer += Time.deltaTime / 1.0f;
            if (_oneSecondTimer > 1.0f)
            {
                _oneSecondTimer = 1.0f;
            }
            cannonBone.Rotation = Mathf.Lerp(_initialRotation, newRotation, _oneSecondTimer);
            yield return new WaitForEndOfFrame();
        }
        ShootToDamage();
    }

    void ShootToDamage() {
        app.InGamePlayNotify("shoot.to.damage");
        app.InGamePlayNotify("cannon.attack");
    }

    /// <summary>
    /// After the shared wait, this fires the shot effect, shows the ball and flies it with OutCubic
    /// on every axis. The timer grows by deltaTime / 1.2, so the flight lasts about 1.2 seconds.
    /// </summary>
    IEnumerator Co_MoveCannonBallForDamagingBuilding(Vector3 finalPosition){
        yield return new WaitForSeconds(Constants.AttackAnimations.waitTimeToShootCannonBall);

        PlayCannonShootFX ();
        cannonBallSpine.gameObject.Activate();

        float _oneSecondTimer = 0f;
        // Both ends are shifted down by the ball's rect height, and the target by 1.6 times that
        // amount. With a height of 100, the start drops 100 units and the target sits 160 below
        // finalPosition.
        Vector3 _currentPosition = new Vector3(cannonBallSpine.transform.position.x, cannonBallSpine.transform.position.y, cannonBallSpine.transform.position.z) + GetCannonBallHeightDiference();
        Vector3 _finalPosition = (finalPosition + (GetCannonBallHeightDiference() * 1.6f));
        float xPos = cannonBallSpine.transform.position.x;
        CannonBallSpine.AnimationState.SetAnimation(0, "cannonBall_attack", false);

        while (_oneSecondTimer < 1.0f)
        {
            _oneSecondTimer += Time.deltaTime / 1.2f;
            if (_oneSecondTimer > 1.0f)
            {
                _oneSecondTimer = 1.0f;
            }
            // 0.8 * 0.125 is 0.1, so the skeleton component is enabled about 0.12 seconds into the
            // 1.2-second flight and stays enabled from then on.
            if (_oneSecondTimer > 0.8f*0.125f){
                CannonBallSpine.enabled = true;
            }
            float _yPos = OutCubic(_oneSecondTimer, _currentPosition.y, _finalPosition.y - _currentPosition.y, 1);
            xPos = OutCubic(_oneSecondTimer, _currentPosition.x, _finalPosition.x - _currentPosition.x, 1);
            float zPos = OutCubic(_oneSecondTimer, _currentPosition.z, _finalPosition.z - _currentPosition.z, 1);
            cannonBallSpine.transform.position = new Vector3(xPos, _yPos, zPos);
            yield return new WaitForEndOfFrame();
        }
        // These notices fire only after the clamped timer reaches 1, when the ball sits on the
        // target. end.attack.process carries the unshifted finalPosition.
        app.InGamePlayNotify("cannon.ball.hit.builing");
        app.InGamePlayNotify("end.attack.process", null, finalPosition);
    }

    /// <summary>
    /// Uses the same one-second linear turn as the damage variant, followed by a 0.4 s pause before
    /// ShootToDamageShield sends its notices.
    /// </summary>
    IEnumerator Co_SetCannonRotationForHittingShield(float newRotation)
    {
        float _initialRotation = cannonBone.Rotation;
        float _oneSecondTimer = 0f;
        while (_oneSecondTimer < 1.0f)
        {
            _oneSecondTimer += Time.deltaTime / 1.0f;
            if (_oneSecondTimer > 1.0f)
            {
                _oneSecondTimer = 1.0f;
            }
            cannonBone.Rotation = Mathf.Lerp(_initialRotation, newRotation, _oneSecondTimer);
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.4f);
        ShootToDamageShield();
    }

    void ShootToDamageShield()
    {
        app.InGamePlayNotify("shoot.to.damage.shield");
        app.InGamePlayNotify("cannon.attack");
    }

    /// <summary>
    /// Flies the ball to a point 20 units above finalPosition, shifted down by the ball's height,
    /// and then drops it to y = -120.
    /// </summary>
    IEnumerator Co_MoveCannonBallForHittingShield(Vector3 finalPosition)
    {
        yield return new WaitForSeconds(Constants.AttackAnimations.waitTimeToShootCannonBall);
        float _oneSecondTimer = 0f;
        Vector3 _currentPosition = new Vector3(cannonBallSpine.transform.position.x, cannonBallSpine.transform.position.y, cannonBallSpine.transform.position.z);
        Vector3 _finalPosition = new Vector3(finalPosition.x, (finalPosition.y + 20.0f), finalPosition.z) + GetCannonBallHeightDiference();
        float _yPos;
        float _zPos;
        float _xPos = cannonBallSpine.transform.position.x;

        //Call attack shield Fx
        app.InGamePlayNotify("cannon.ball.hit.shield");

        // The hit.shield notice goes out before this 0.4 s wait, so the ball only appears and
        // fires after the shield notice.
        yield return new WaitForSeconds(0.4f);
        PlayCannonShootFX();
        cannonBallSpine.gameObject.Activate();
        CannonBallSpine.AnimationState.SetAnimation(0, "cannonBall_blocked", false);
        // The rise stops once the timer passes 0.7, which takes about 0.84 seconds at deltaTime /
        // 1.2 per frame. OutCubic gives roughly 1.35 at 0.7, so the ball stops past the shifted
        // target.
        while (_oneSecondTimer < 0.7f)
        {
            _oneSecondTimer += Time.deltaTime / 1.2f;
            if (_oneSecondTimer > 1.0f)
            {
                _oneSecondTimer = 1.0f;
            }
            _yPos = OutCubic(_oneSecondTimer, _currentPosition.y, _finalPosition.y - _currentPosition.y, 1);
            _xPos = OutCubic(_oneSecondTimer, _currentPosition.x, _finalPosition.x - _currentPosition.x, 1);
            _zPos = OutCubic(_oneSecondTimer, _currentPosition.z, _finalPosition.z - _currentPosition.z, 1);
            cannonBallSpine.transform.position = new Vector3(_xPos, _yPos, _zPos);

            yield return new WaitForEndOfFrame();
        }

        // The fall starts wherever the rise stopped. x is scaled by 1.2 (50 becomes 60), y falls
        // to -120 and z is held.
        _oneSecondTimer = 0;
        _currentPosition = cannonBallSpine.transform.position;
        _finalPosition = new Vector3(cannonBallSpine.transform.position.x * 1.2f, -120, cannonBallSpine.transform.position.z);
        if(app.view.deckView.isOnPowerShotMode){
            SoundManager.instance.PlaySoundEffect(AudioNames.Attack_ShieldBreak.ToString());
        } else {
            SoundManager.instance.PlaySoundEffect(AudioNames.Attack_ShieldBreak.ToString());
            
        }

        while (_oneSecondTimer < 1.0f)
        {
            _oneSecondTimer += Time.deltaTime / 1.2f;
            if (_oneSecondTimer > 1.0f)
            {
                _oneSecondTimer = 1.0f;
            }

            // InElastic drives y and NoEasing drives x linearly; both land on their targets at
            // timer 1.
            _yPos = InElastic(_oneSecondTimer, _currentPosition.y, _finalPosition.y - _currentPosition.y, 1);
            _xPos = NoEasing(_oneSecondTimer, _currentPosition.x, _finalPosition.x - _currentPosition.x, 1);
            cannonBallSpine.transform.position = new Vector3(_xPos, _yPos, cannonBallSpine.transform.position.z);

            yield return new WaitForEndOfFrame();
        }

        // Unlike the damage path, no position is passed with end.attack.process here.
        app.hudManager.upperHUDHandler.UpdateGold(0);
        app.InGamePlayNotify("end.attack.process");
    }

    /// <summary>
    /// Started by ResetCannonBall; it eases cannonBone back to rotation 0 over about one second.
    /// </summary>
    IEnumerator Co_MoveCannonToCenter(){
        float _initialRotation = cannonBone.Rotation;
        float _oneSecondTimer = 0f;
        while (_oneSecondTimer < 1.0f)
        {
            _oneSecondTimer += Time.deltaTime / 1.0f;
            if (_oneSecondTimer > 1.0f)
            {
                _oneSecondTimer = 1.0f;
            }
            cannonBone.Rotation = Mathf.Lerp(_initialRotation, 0, _oneSecondTimer);
            yield return new WaitForEndOfFrame();
        }
    }

    /**
     * Position easing equation
     * @param t - current time
     * @param b - initial value
     * @param c - final value
     * @param d - duration
     */
    private float OutCubic(float t, float b, float c, float d) {
        // c is used as the change added to b, so callers pass final minus start. The polynomial in
        // t/d gives 0 at t = 0 and about 0.9999 at t = 1 (2.8975 - 6.7925 + 7.8949 - 9 + 6). At t
        // = 0.7 it is about 1.35, so the value overshoots b + c before settling.
        float ts = (t /= d) * t;
        float tc = ts * t;
        return b + c * (2.8975f * tc * ts + -6.7925f * ts * ts + 7.8949f * tc + -9.0f * ts + 6.0f * t);
    }

    /**
     * Position easing equation
     * @param t - current time
     * @param b - initial value
     * @param c - final value
     * @param d - duration
     */
    private float InElastic(float t, float b, float c, float d) {
        // The coefficients sum to 8.4 - 23.3 + 20.7 - 4.2 - 0.6 = 1.0, so the value runs from b at
        // t = 0 to exactly b + c at t = d. Near t = 0 the -0.6t term dips it slightly against c
        // first.
        float ts = (t /= d) * t;
        float tc = ts * t;
        return b + c * (8.4f * tc * ts + -23.3f * ts * ts + 20.7f * tc + -4.2f * ts + -0.6f * t);
    }

    private float NoEasing (float t, float b, float c, float d) {
        // Plain linear blend: with b = 50, c = 10 and t/d = 0.5 the result is 55.
        t = t / d;
        return b + c * t;
    }

     Vector3 GetCannonBallHeightDiference(){
        // Points down by the ball's rect height, so a height of 100 gives (0, -100, 0). The flight
        // coroutines use it to offset their start and end points.
        return Vector3.up * -cannonBallSpine.GetComponent<RectTransform>().rect.height;
    }
    

    /// <summary>
    /// Readies the ball for the next shot: the skeleton is reinitialized, moved back to its
    /// parent's origin and hidden, and the cannon turns back to 0.
    /// </summary>
    public void ResetCannonBall(){
        CannonBallSpine.Initialize(false);
        cannonBallSpine.GetComponent<RectTransform>().localPosition = Vector3.zero;
        cannonBallSpine.gameObject.Deactivate();

        StartCoroutine(Co_MoveCannonToCenter());
    }

    void MoveDeckTocCamera()
    {
        // MoveBy treats amount as an offset, so the deck moves by the camera position minus 20
        // units of world forward, over 2 seconds.
        iTween.MoveBy(deckSpine.gameObject, iTween.Hash("amount", Camera.main.transform.position - Vector3.forward * 20f, "time", 2f, "easeType", iTween.EaseType.easeInOutExpo));
    }

    public void ToogleDeckActive()
    {
        // The current active state decides the direction of every step below, so the deck,
        // balloon, pet and multiplier all flip together.
        bool _isActive = deckSpine.gameObject.activeInHierarchy;
        deckSpine.gameObject.SetActive(!_isActive);

        if (!_isActive)
        {                
            // The pet reappears only if the active pet's level is above 0.
            if (app.controller.petController.GetPetTypeUserPet(app.model.UserModel.activePet).Level > 0)
            {
                app.view.petView.ActivatePet();
            }
        } 
        else 
        {
            app.view.petView.DeactivatePet();
        }

        balloonSpine.gameObject.SetActive(!_isActive);

        // Showing goes through ShowMultiplier, which still requires island number 2 or higher.
        if (!_isActive)
            ShowMultiplier();
        else
            multiplierSpine.gameObject.Deactivate();
        // idle_x{n} is queued in both directions: a multiplier of 3 queues idle_x3 even while the
        // multiplier is being hidden.
        AddMultiplierAnimation(0, string.Format("idle_x{0}", app.model.RouletteModel.currentMultiplier), false, 0);
    }

    public void ShowDeck(bool show) 
    {
        if (show)
        {
            deckSpine.gameObject.Activate();
            balloonSpine.gameObject.Activate();
            ShowMultiplier();
        }
        else
        {
            deckSpine.gameObject.Deactivate();
            balloonSpine.gameObject.Deactivate();
            multiplierSpine.gameObject.Deactivate();
        }
    }

    public void ShowMultiplier()
    {
        // An island number of 1 or lower keeps the multiplier hidden; from 2 up it is shown.
        if(app.model.IslandsModel.PlayerIsland.IslandNumber >= 2)
            multiplierSpine.gameObject.Activate();
        else
            multiplierSpine.gameObject.Deactivate();
    }

    public void EnableDeckRenderer(bool state){
        deckSpine.GetComponent<MeshRenderer>().enabled = state;
    }

    public void SetMultiplierAnimation(int index, string name, bool loop)
    {
        multiplierSpine.Initialize(false);
        // Replaces the clip on the given track, and Update(0) applies it without advancing time,
        // so the next frame already shows it.
        multiplierSpine.AnimationState.SetAnimation(index, name, loop);
        multiplierSpine.AnimationState.Update(0);
    }

    public void AddMultiplierAnimation(int index, string name, bool loop, float delay)
    {
        multiplierSpine.AnimationState.AddAnimation(index, name, loop, delay);
        multiplierSpine.AnimationState.Update(0);
    }

    public void SetDeckAnimation(int index, string name, bool loop){
        deckSpine.Initialize(false);
        balloonSpine.Initialize(false);
        // Deck and balloon receive the same clip on the same track, so every deck clip name also
        // needs a clip of that name on the balloon skeleton. Update(0) poses both at once without
        // advancing time.
        deckSpine.AnimationState.SetAnimation(index, name, loop);
        balloonSpine.AnimationState.SetAnimation(index, name, loop);
        deckSpine.Update(0);
        balloonSpine.Update(0);
    }

    public void AddDeckAnimation(int index, string name, bool loop, float delay){
        // Queues without initializing and without Update(0). SetDeckToSpinMode is the only caller
        // here that queues without a preceding SetDeckAnimation.
        deckSpine.AnimationState.AddAnimation(index, name, loop, delay);
        balloonSpine.AnimationState.AddAnimation(index, name, loop, delay);
    }
}
