/*
 * Shows the score from each NScoreUpdated message in a Text label, subscribing in Start and
 * unsubscribing on destroy.
 */
using SollaVik;
using Zalvivo;
using UnityEngine;
using UnityEngine.UI;

public class ScoreDisplay : MonoBehaviour
{
    public Text scoreLabel;

    void Start()
    {
        Messenger.AddListener<NScoreUpdated>(OnScoreUpdate);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<NScoreUpdated>(OnScoreUpdate);
    }

    private void OnScoreUpdate(NScoreUpdated msg)
    {
        scoreLabel.text = msg.score.ToString();
    }
}
