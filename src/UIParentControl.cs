/*
 * Shows a timed arithmetic question answered by tapping a counter. Show picks the answer, sets the
 * static Instance and stores the action; Click counts taps and schedules a check; the static
 * Destroy, reached from that check, Close or Update's timeout, runs the action only on a matching
 * count, then removes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class UIParentControl : MonoBehaviour
{
    public GameObject ParentControlPanel;
    public Text QestionText;
    public Button AnswerButton;
    public Text AnswerText;
    public Text TimerText;

    public static Object Resource;

    public float lastClick = 0;
    public float TimeToClose = 5;
    public float TimeForCheckAnswer = 1.5f;

    private int currentAnswer = -1;
    
    private System.Action answerAction = () => { };

    public static GameObject Instance = null;

    void Start ()
    {
    }
    
    #region call on from anywhere
    /// <summary>
    /// Invokes the action at once; no panel is shown.
    /// </summary>
    public static void Create(System.Action correctAnswerAction)
    {
        correctAnswerAction();
    }
    
    public static void Destroy()
    {
        if (Instance != null)
        {
            var ui = Instance.GetComponent<UIParentControl>();
            // A wrong or partial count still closes the panel, just without running the action.
            if(int.Parse(ui.AnswerText.text) == ui.currentAnswer)
            {
                ui.answerAction();
            }

            Object.Destroy(Instance);
        }
        Instance = null;
    }

    public void Show(System.Action correctAnswerAction)
    {
        Instance = gameObject;
        answerAction = correctAnswerAction;
        AnswerText.text = (0).ToString();

        var random = new System.Random(System.DateTime.Now.Millisecond);
        // The upper bound is exclusive, so the answer is 2 through 9.
        currentAnswer = random.Next(2, 10);

        var questionList = new List<string>();

        // For any answer n, "1 + (n-1) = ?" qualifies, so the list always has a question to pick.
        for (int i = 1; i < 15; i++)
        {
            for (int j = 1; j < 15; j++)
            {
                if (i*j == currentAnswer) questionList.Add(string.Format("{0} * {1} = ?", i, j));
                // Integer division kept only when exact; for answer 3 this adds 3 / 1, 6 / 2 and 9
                // / 3.
                if (i/j == currentAnswer && i%j == 0) questionList.Add(string.Format("{0} / {1} = ?", i, j));
                if (i - j == currentAnswer) questionList.Add(string.Format("{0} - {1} = ?", i, j));
                if (i + j == currentAnswer) questionList.Add(string.Format("{0} + {1} = ?", i, j));
            }    
        }

        QestionText.text = questionList[random.Next(0, questionList.Count)];
    }

    #endregion

    #region UI functions
    private IEnumerator CheckAnswer()
    {
        yield return new WaitForSeconds(TimeForCheckAnswer);
        // Only a matching count ends the panel here; otherwise it stays until the timeout.
        if (int.Parse(AnswerText.text) == currentAnswer)
            Destroy();
    }

    public void Click()
    {
        // Each tap restarts the TimeForCheckAnswer wait, so the check runs only after tapping
        // stops.
        StopAllCoroutines();
        AnswerText.text = (int.Parse(AnswerText.text) + 1).ToString();
        StartCoroutine(CheckAnswer());
        // Any tap resets the idle timer, delaying the timeout.
        lastClick = 0;
    }

    public void Close()
    {
        Destroy();
    }

    void Update () 
    {
        if (lastClick > TimeToClose)
            Destroy();

        lastClick += Time.deltaTime;
        // Whole seconds left, truncated and floored at 0: with TimeToClose 5 and lastClick 1.3 it
        // shows 3.
        TimerText.text = Mathf.Max(0, (int)(TimeToClose - lastClick)).ToString(CultureInfo.InvariantCulture);
    }

    #endregion
}
