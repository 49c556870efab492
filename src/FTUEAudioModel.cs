/*
 * Holds page, help and reveal clips, played through the methods inherited from AudioModel.
 */
using UnityEngine;

public class FTUEAudioModel : AudioModel {
	public AudioSource pageChanged;
	public AudioSource helpShown;
	public AudioSource helpHide;
	public AudioSource revealIcon;
	public AudioSource revealName;
	public AudioSource revealText;
	public AudioSource revealButton;
}
