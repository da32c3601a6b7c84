/*
 * Runs a two-speaker dialogue panel. ShowLeft and ShowRight each pop in a speech bubble, slide a
 * text panel in from the opposite side, put the given line into the bubble's child Text and may
 * play a voice track. m_currPersion remembers which side is showing, so a repeat call for that
 * side only swaps the text and replays the tweens without a full reset. Pressing next hides the
 * panel, waits one second, stops the voice and invokes onNext. An optional callback is timed by a
 * tween on this transform.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;
using System.Collections;

public class TalkUIController : MonoBehaviour {

	public RectTransform leftBg;
	public RectTransform rightTxt;

	public RectTransform rightBg;
	public RectTransform leftTxt;

	public RectTransform btnNext;

	public Action onNext;

	private Person m_currPersion;

	private enum Person
	{
		None, 
		Left,
		Right,
	}

	private string m_currentSound;

	/// <summary>
	/// Scale of the next button as set in the scene. Awake reads it, and it is the target of the
	/// button's pop-in and pulse.
	/// </summary>
	private float m_btnNextSc;

	private void Awake ()
	{
		m_btnNextSc = btnNext.localScale.x;
		Reset ();
	}

	/// <summary>
	/// Kills the tweens of every panel part and hides them all. Setting the side to None makes the
	/// next Show call treat its side as new.
	/// </summary>
	public void Reset ()
	{
		this.enabled = true;

		leftBg.DOKill (false);
		rightTxt.DOKill (false);
		rightBg.DOKill (false);
		leftTxt.DOKill (false);
		btnNext.DOKill (false);

		leftBg.gameObject.SetActive (false);
		rightTxt.gameObject.SetActive (false);
		rightBg.gameObject.SetActive (false);
		leftTxt.gameObject.SetActive (false);
		btnNext.gameObject.SetActive (false);

		m_currPersion = Person.None;
	}

	public void StopSound ()
	{
		if (!string.IsNullOrEmpty (m_currentSound)) {
			AudioManager.Instance.StopMusicByPath (m_currentSound);
		}
	}

	/// <summary>
	/// infoUrl is shown as the text itself. Only when coming from the other side or from None does
	/// it reset, zero the bubble scale, move the text panel to x -600 and play the bubble sound; a
	/// repeat starts its tweens from where the parts already are.
	/// </summary>
	public void ShowLeft (string infoUrl, string soundUrl = null, bool showNextBtn = true, float time = 17f, Action callBack = null)
	{
		m_currentSound = soundUrl;

		if (m_currPersion != Person.Left) {
			Reset ();
		}

		leftBg.gameObject.SetActive (true);
		if (m_currPersion != Person.Left) {
			leftBg.localScale = Vector3.zero;
		}

		rightTxt.gameObject.SetActive (true);
		if (m_currPersion != Person.Left) {
			rightTxt.anchoredPosition = new Vector2 (-600, rightTxt.anchoredPosition.y);
		}

		Text txt = leftBg.GetChild (0).GetComponent<Text> ();

		if (m_currPersion != Person.Left) {
			AudioManager.Instance.PlaySoundEffect ("UI/story_bubble");
		}

		txt.text = infoUrl;

		leftBg.DOKill (false);
		// The bubble grows to full size over 0.5 s. The text panel then slides to x -130, starting
		// after a 0.5 s delay so it follows the bubble.
		leftBg.DOScale (1, 0.5f).SetEase (Ease.OutBack);

		rightTxt.DOKill (false);
		rightTxt.DOAnchorPosX (-130, 0.3f).SetEase (Ease.OutBack).SetDelay (0.5f);

		if (!string.IsNullOrEmpty (soundUrl)) {
			AudioManager.Instance.PlayMusic (soundUrl);
		}

		if (showNextBtn) {
			ShowNextBtn ();
		}

		if (callBack != null) {
			// The tween on this transform acts as a timer: callBack runs once time seconds (17 by
			// default) plus the 0.1 s duration have passed, unless Hide kills it first.
			this.transform.DOScale (1, 0.1f).SetDelay (time).OnComplete (() => {
				callBack ();
			});
		}

		m_currPersion = Person.Left;
	}

	public void ShowRight (string infoUrl, string soundUrl, bool showNextBtn = true, float time = 17f, Action callBack = null)
	{
		m_currentSound = soundUrl;

		if (m_currPersion != Person.Right) {
			Reset ();
		}

		rightBg.gameObject.SetActive (true);
		if (m_currPersion != Person.Right) {
			rightBg.localScale = Vector3.zero;
		}
		leftTxt.gameObject.SetActive (true);
		if (m_currPersion != Person.Right) {
			leftTxt.anchoredPosition = new Vector2 (600, leftTxt.anchoredPosition.y);
		}

		Text txt = rightBg.GetChild (0).GetComponent<Text> ();

		if (m_currPersion != Person.Right) {
			AudioManager.Instance.PlaySoundEffect ("UI/story_bubble");
		}

		txt.text = infoUrl;


		rightBg.DOKill (false);
		// The target scale has x of -1, so the right bubble is drawn mirrored.
		rightBg.DOScale (new Vector3 (-1, 1, 1), 0.5f).SetEase (Ease.OutBack);

		leftTxt.DOKill (false);
		leftTxt.DOAnchorPosX (160, 0.3f).SetEase (Ease.OutBack).SetDelay (0.5f);

		AudioManager.Instance.PlayMusic (soundUrl);

		if (showNextBtn) {
			ShowNextBtn ();
		}

		if (callBack != null) {
			this.transform.DOScale (1, 0.1f).SetDelay (time).OnComplete (() => {
				callBack ();
			});
		}

		m_currPersion = Person.Right;
	}

	public void ShowNextBtn ()
	{
		btnNext.gameObject.SetActive (true);

		btnNext.DOKill ();
		btnNext.localScale = Vector3.zero;
		// Pops in from zero, then pulses forever between its base scale and 1.2 times it, one
		// second each way, until its tweens are killed.
		btnNext.DOScale (m_btnNextSc, 0.5f).SetEase (Ease.OutBack).OnComplete (() => {
			btnNext.DOScale (m_btnNextSc * 1.2f, 1).SetLoops (-1, LoopType.Yoyo);
		});
	}

	/// <summary>
	/// Disables the component and animates out whichever parts are active. Text panels slide back
	/// to x ±600 and hide when done; bubbles shrink to zero but stay active.
	/// </summary>
	public void Hide ()
	{
		this.enabled = false;

		if (rightTxt.gameObject.activeSelf) {
			rightTxt.DOKill (false);
			rightTxt.DOAnchorPosX (-600, 0.3f).SetEase (Ease.InBack).OnComplete (() => {
				rightTxt.gameObject.SetActive (false);
			});
		}

		if (leftTxt.gameObject.activeSelf) {
			leftTxt.DOKill (false);
			leftTxt.DOAnchorPosX (600, 0.3f).SetEase (Ease.InBack).OnComplete (() => {
				leftTxt.gameObject.SetActive (false);
			});
		}

		if (leftBg.gameObject.activeSelf) {
			leftBg.DOKill (false);
			AudioManager.Instance.PlaySoundEffect ("UI/pop_up_close");
			leftBg.DOScale (0, 0.5f).SetEase (Ease.InBack);
		}
		if (rightBg.gameObject.activeSelf) {
			rightBg.DOKill (false);
			AudioManager.Instance.PlaySoundEffect ("UI/pop_up_close");
			rightBg.DOScale (0, 0.5f).SetEase (Ease.InBack);
		}

		// Killing the tweens on this transform cancels any pending Show callback.
		this.transform.DOKill (false);

		btnNext.gameObject.SetActive (false);
		m_currPersion = Person.None;
	}

	public void OnClickNext (GameObject go)
	{
		go.SetActive (false);
		btnNext.DOKill (false);
		btnNext.gameObject.SetActive (false);
		Hide ();

		StopCoroutine (nextFunc (go));
		StartCoroutine (nextFunc (go));
	}

	/// <summary>
	/// The one-second wait outlasts the 0.5 s exit tweens that Hide started; only then does the
	/// button object come back and onNext fire.
	/// </summary>
	protected IEnumerator nextFunc (GameObject go)
	{
		yield return new WaitForSeconds (1f);
		go.SetActive (true);

		StopSound ();

		if (onNext != null) {
			onNext ();
		}
	}

	/// <summary>
	/// Loads an image from FileUtil.streamingAssetPath plus url and puts it on sr. An unpacked old
	/// sprite is destroyed along with its texture; a packed or missing one is just cleared. On
	/// success the texture is clamped, named after url and passed to callBack. On error sr keeps no
	/// sprite and callBack gets null.
	/// </summary>
	protected IEnumerator LoadSpriteAndReplace (string url, Image sr, Action<Texture2D> callBack = null)
	{
		var www = new WWW (FileUtil.streamingAssetPath + url);
		yield return www;

		if (www.isDone) {
			if (sr) {
				if (sr.sprite && !sr.sprite.packed && sr.sprite.texture) {
                    DestroyImmediate(sr.sprite.texture, false);
                    DestroyImmediate(sr.sprite, false);
				} else {
					sr.sprite = null;
				}
			}

			if (null == www.error || www.error.Length == 0) {
				var newTexture = www.textureNonReadable;
				newTexture.wrapMode = TextureWrapMode.Clamp;

				if (sr) {
					// The pivot is at the centre with 100 pixels per unit; SetNativeSize then
					// sizes the Image to the texture's pixel size.
					sr.sprite = Sprite.Create (newTexture, new Rect (0, 0, newTexture.width, newTexture.height), Vector2.one * 0.5f, 100f, 0, SpriteMeshType.FullRect);
					sr.SetNativeSize ();
				}

				newTexture.name = url;

				if (callBack != null) {
					callBack (newTexture);
				}
			} else {
				if (callBack != null) {
					callBack (null);
				}
			}
		}

		// Runs on both the success and error paths once the request has finished.
		www.Dispose ();
	}
}
