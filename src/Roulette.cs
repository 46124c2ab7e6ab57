using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wheel. Spin draws the result slice from the slice chances and starts the turn: the wheel
/// accelerates with the spin's preset, keeps full speed while the reward is granted
/// (OnRouletteWaitForServer, which RouletteView sends on as "roulette.waiting"), and after
/// RouletteDecelerateCommand it slows down onto the drawn slice and raises OnRouletteStop
/// ("roulette.Stopped"). It turns in Update by Time.deltaTime, so once the server has answered a
/// spin ends after the preset's deceleration time.
/// </summary>
public class Roulette : MVCElement
{
    public static event Action OnRouletteStop;
    public static event Action OnRouletteStartDeceleration;
    public static event Action OnRouletteMiddleDeceleration;
    public static event Action OnRouletteEndDeceleration;
    public static event Action OnRouletteWaitForServer;

    [Header("Settings")]
    public RouletteBehavior rouletteBehavior = RouletteBehavior.StopsWithDeceleration;
    public RouletteRotation rouletteRotation = RouletteRotation.Clockwise;
    public RouletteSizeSettings rouletteSizeSettings = RouletteSizeSettings.FixedSize;
    /// <summary>
    /// One preset is drawn per spin; RouletteView picks the finish sound by its name ("Sudden
    /// Stop", "BackAndForth").
    /// </summary>
    public List<RouletteSpinPreset> rouletteSpinPresets = new List<RouletteSpinPreset>();
    public float goToSliceTime = 1f;

    [Header("State")]
    public List<SliceComponent> rouletteSlicesList = new List<SliceComponent>();
    public SliceComponent currentSliceComponent;
    public RouletteSpinPreset currentRouletteStopPreset;

    private enum SpinPhase
    {
        Idle,
        Accelerating,
        WaitingForServer,
        Decelerating,
        GoingToSlice
    }

    private RouletteState m_rouletteState = RouletteState.WaitingForSpin;
    private SpinPhase m_spinPhase = SpinPhase.Idle;
    private float m_currentAngle;
    private float m_phaseStartAngle;
    private float m_phaseAngle;
    private float m_phaseTime;
    private float m_fullSpeed;
    private bool m_middleDecelerationRaised;
    private Action m_arrivedAtSlice;

    /// <summary>
    /// True from Spin until the wheel stops, and while GoToSlice moves it, so a spin press or a
    /// screen change cannot start in the middle of a turn.
    /// </summary>
    public bool isSpinning
    {
        get { return m_rouletteState == RouletteState.Spinnig; }
    }

    /// <summary>
    /// Takes the slices under the wheel in hierarchy order and lays them out from the pointer:
    /// slice 0 sits under the pointer at angle 0, the next ones follow counter-clockwise.
    /// Values and chances are filled afterwards by RouletteModel.FillRouletteData.
    /// </summary>
    public void InitiateRoulette()
    {
        rouletteSlicesList = new List<SliceComponent>(transform.GetComponentsInChildren<SliceComponent>());

        float sliceSize = 0f;
        switch (rouletteSizeSettings)
        {
            case RouletteSizeSettings.FixedSize:
                // Every slice takes the same share of the wheel, e.g. 10 slices of 36 degrees.
                sliceSize = 360f / rouletteSlicesList.Count;
                break;
        }

        for (int i = 0; i < rouletteSlicesList.Count; i++)
        {
            SliceAngles sliceAngles = new SliceAngles();
            sliceAngles.middleOfSliceAngle = i * sliceSize;
            sliceAngles.startAngle = sliceAngles.middleOfSliceAngle - sliceSize / 2f;
            sliceAngles.endAngle = sliceAngles.startAngle + sliceSize;
            sliceAngles.totalAngle = sliceSize;
            rouletteSlicesList[i].sliceData.sliceAngles = sliceAngles;
        }

        m_spinPhase = SpinPhase.Idle;
        m_rouletteState = RouletteState.WaitingForSpin;
        SetAngle(0f);
        if (rouletteSlicesList.Count > 0)
        {
            currentSliceComponent = rouletteSlicesList[0];
        }
    }

    /// <summary>
    /// Draws the result slice and the stop preset, then starts accelerating. The spin button is
    /// switched off here; RouletteController switches it back on after the stop.
    /// </summary>
    public void Spin()
    {
        currentSliceComponent = GetSliceByChance();
        currentRouletteStopPreset = rouletteSpinPresets[UnityEngine.Random.Range(0, rouletteSpinPresets.Count)];

        m_phaseStartAngle = m_currentAngle;
        m_phaseTime = 0f;
        m_fullSpeed = 0f;
        m_spinPhase = SpinPhase.Accelerating;
        m_rouletteState = RouletteState.Spinnig;

        app.InGamePlayNotify(MVCNotifications.Roulette.DisableRouletteButton);
    }

    /// <summary>
    /// Called once the reward of the drawn slice has been granted. Only a wheel waiting for the
    /// server starts to slow down.
    /// </summary>
    public void RouletteDecelerateCommand()
    {
        if (m_spinPhase != SpinPhase.WaitingForServer)
        {
            return;
        }

        // The preset's turns first, then on to the middle of the drawn slice. For example, at
        // angle 0 turning clockwise with 2 turns and the slice at -36, the wheel covers 720 + 36.
        float turns = currentRouletteStopPreset.decelerationSpins * 360f;
        float angleAfterTurns = m_currentAngle + GetDirection() * turns;
        m_phaseAngle = turns + Repeat(GetDirection() * (GetSliceAngle(currentSliceComponent) - angleAfterTurns), 360f);
        m_phaseStartAngle = m_currentAngle;
        m_phaseTime = 0f;
        m_middleDecelerationRaised = false;
        m_spinPhase = SpinPhase.Decelerating;

        if (OnRouletteStartDeceleration != null)
        {
            OnRouletteStartDeceleration();
        }
    }

    /// <summary>
    /// Turns the wheel onto the slice over goToSliceTime, then calls arrived. The slice becomes
    /// the current one at once, which RouletteView.InstantiateRouletteUpgradeFX reads on arrival.
    /// </summary>
    public void GoToSlice(SliceComponent slice, Action arrived)
    {
        currentSliceComponent = slice;
        m_arrivedAtSlice = arrived;
        m_phaseStartAngle = m_currentAngle;
        m_phaseAngle = Repeat(GetDirection() * (GetSliceAngle(slice) - m_currentAngle), 360f);
        m_phaseTime = 0f;
        m_spinPhase = SpinPhase.GoingToSlice;
        m_rouletteState = RouletteState.Spinnig;
    }

    public void SetToSlice(SliceComponent slice)
    {
        currentSliceComponent = slice;
        SetAngle(Repeat(GetSliceAngle(slice), 360f));
    }

    /// <summary>
    /// Returns null when no slice has that name.
    /// </summary>
    public SliceComponent GetSliceByName(string sliceName)
    {
        for (int i = 0; i < rouletteSlicesList.Count; i++)
        {
            if (rouletteSlicesList[i].sliceData.sliceName == sliceName)
            {
                return rouletteSlicesList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The slice text is formatted as RouletteView formats the multiplied value shown over it.
    /// </summary>
    public void ChangeSliceValue(string sliceName, int value)
    {
        SliceComponent slice = GetSliceByName(sliceName);
        slice.sliceData.sliceIntValue = value;
        slice.sliceData.sliceTextValue = NumberFormatter.ToFormattedString(value, true);
        slice.sliceTextComponent.text = slice.sliceData.sliceTextValue;
    }

    public void ChangeSliceChance(string sliceName, int chance)
    {
        GetSliceByName(sliceName).sliceData.sliceChance = chance;
    }

    /// <summary>
    /// Weighted pick. Each slice owns the draws from the sum of the chances before it, up to but
    /// not including that sum plus its own chance; a slice with chance 0 is never drawn. For
    /// example, with Gold1 = 3 and Attack = 1 (total 4), draws 0 to 2 give Gold1 and 3 gives
    /// Attack.
    /// </summary>
    SliceComponent GetSliceByChance()
    {
        int totalChance = 0;
        for (int i = 0; i < rouletteSlicesList.Count; i++)
        {
            totalChance += rouletteSlicesList[i].sliceData.sliceChance;
        }

        int draw = UnityEngine.Random.Range(0, totalChance);
        int rangeEnd = 0;
        for (int i = 0; i < rouletteSlicesList.Count; i++)
        {
            rangeEnd += rouletteSlicesList[i].sliceData.sliceChance;
            if (draw < rangeEnd)
            {
                return rouletteSlicesList[i];
            }
        }
        return null;
    }

    void Update()
    {
        switch (m_spinPhase)
        {
            case SpinPhase.Accelerating:
                Accelerate();
                break;

            case SpinPhase.WaitingForServer:
                SetAngle(m_currentAngle + m_fullSpeed * Time.deltaTime);
                break;

            case SpinPhase.Decelerating:
                Decelerate();
                break;

            case SpinPhase.GoingToSlice:
                MoveToSlice();
                break;
        }
    }

    /// <summary>
    /// The acceleration curve maps the share of accelerationTimeToFullSpeed passed to the share of
    /// accelerationSpins turned. The speed of the last step is kept while the server answers.
    /// </summary>
    void Accelerate()
    {
        m_phaseTime += Time.deltaTime;
        float progress = GetProgress(m_phaseTime, currentRouletteStopPreset.accelerationTimeToFullSpeed);
        float angle = m_phaseStartAngle + GetDirection() * currentRouletteStopPreset.accelerationSpins * 360f * currentRouletteStopPreset.accelerationCurve.Evaluate(progress);
        m_fullSpeed = (angle - m_currentAngle) / Time.deltaTime;
        SetAngle(angle);

        if (progress >= 1f)
        {
            // The phase changes first: the grant can answer at once and call
            // RouletteDecelerateCommand from inside this event.
            m_spinPhase = SpinPhase.WaitingForServer;
            if (OnRouletteWaitForServer != null)
            {
                OnRouletteWaitForServer();
            }
        }
    }

    /// <summary>
    /// The deceleration curve maps the share of decelerationTimeToComplete passed to the share of
    /// the distance covered, so a curve that goes past 1 and back swings the wheel back and forth.
    /// StopsWithDeceleration, the game's behaviour, takes the preset's time; the other behaviours
    /// stop on the drawn slice in the next frame. The middle event comes at half the time.
    /// </summary>
    void Decelerate()
    {
        m_phaseTime += Time.deltaTime;
        float duration = rouletteBehavior == RouletteBehavior.StopsWithDeceleration ? currentRouletteStopPreset.decelerationTimeToComplete : 0f;
        float progress = GetProgress(m_phaseTime, duration);
        SetAngle(m_phaseStartAngle + GetDirection() * m_phaseAngle * currentRouletteStopPreset.decelerationCurve.Evaluate(progress));

        if (!m_middleDecelerationRaised && progress >= 0.5f)
        {
            m_middleDecelerationRaised = true;
            if (OnRouletteMiddleDeceleration != null)
            {
                OnRouletteMiddleDeceleration();
            }
        }

        if (progress >= 1f)
        {
            // Whatever the curve's last key, the wheel ends exactly on the middle of the drawn
            // slice.
            SetAngle(Repeat(m_phaseStartAngle + GetDirection() * m_phaseAngle, 360f));
            m_spinPhase = SpinPhase.Idle;
            m_rouletteState = RouletteState.FinishedSpinning;

            if (OnRouletteEndDeceleration != null)
            {
                OnRouletteEndDeceleration();
            }
            if (OnRouletteStop != null)
            {
                OnRouletteStop();
            }
        }
    }

    /// <summary>
    /// Eases in and out (3p² - 2p³) in the wheel's turning direction.
    /// </summary>
    void MoveToSlice()
    {
        m_phaseTime += Time.deltaTime;
        float progress = GetProgress(m_phaseTime, goToSliceTime);
        float eased = progress * progress * (3f - 2f * progress);
        SetAngle(m_phaseStartAngle + GetDirection() * m_phaseAngle * eased);

        if (progress >= 1f)
        {
            SetAngle(Repeat(m_currentAngle, 360f));
            m_spinPhase = SpinPhase.Idle;
            m_rouletteState = RouletteState.FinishedSpinning;

            Action arrived = m_arrivedAtSlice;
            m_arrivedAtSlice = null;
            if (arrived != null)
            {
                arrived();
            }
        }
    }

    /// <summary>
    /// The wheel angle that puts the middle of the slice under the pointer.
    /// </summary>
    float GetSliceAngle(SliceComponent slice)
    {
        return -slice.sliceData.sliceAngles.middleOfSliceAngle;
    }

    /// <summary>
    /// A positive z angle turns counter-clockwise, so clockwise turning lowers the angle.
    /// </summary>
    float GetDirection()
    {
        return rouletteRotation == RouletteRotation.Clockwise ? -1f : 1f;
    }

    /// <summary>
    /// Share of the duration passed, capped at 1; a duration of 0 is done at once.
    /// </summary>
    float GetProgress(float time, float duration)
    {
        return Mathf.Min(1f, time / duration);
    }

    /// <summary>
    /// value modulo length, always from 0 up to but not including length; e.g. -36 gives 324.
    /// </summary>
    float Repeat(float value, float length)
    {
        return value - Mathf.Floor(value / length) * length;
    }

    void SetAngle(float angle)
    {
        m_currentAngle = angle;
        transform.localEulerAngles = new Vector3(0f, 0f, angle);
    }
}
