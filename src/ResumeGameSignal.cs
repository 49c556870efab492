/*
 * Payload-free signal; its class alone identifies it to listeners.
 */
using SimpleSignals;

public class ResumeGameSignal : Signal
{
}
