/*
 * Inspector-set sounds for the score summary: the tick, each kind of row, the high-score rows, and
 * arrays of chip and card sounds.
 */
using UnityEngine;

public class SummaryAudioModel : AudioModel
{
    // Score summary stuff
	public AudioSource scoreTick;
    public AudioSource scoreRow;
    public AudioSource bonusRow;
    public AudioSource separatorRow;
    public AudioSource finalScoreRow;
    public AudioSource highScoreRow;
    public AudioSource highScoreRowNewHigh;
    public AudioSource[] chipStacks;
    public AudioSource[] cardFlop;
}
