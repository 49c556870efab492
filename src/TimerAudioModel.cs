/*
 * Countdown warning sounds at minutes, one minute, 30 seconds and 10 seconds.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class TimerAudioModel : AudioModel
{
    public AudioSource timeWarnMinutes;
    public AudioSource timeWarnMinute1;
    public AudioSource timeWarn30s;
    public AudioSource timeWarn10s;
}
