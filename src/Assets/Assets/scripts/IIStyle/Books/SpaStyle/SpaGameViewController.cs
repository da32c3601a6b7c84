/*
 * Runs the steps of a spa game page, each driven by a drag tool hovering over a face part or by a
 * tap on a sprite. Hover handlers either count repeated contacts per target and fade its sprite as
 * the count nears a limit, or run a one-shot effect guarded by a flag. The eye-mask and bitie
 * steps start showCountDownForProgress, a five-second countdown that blocks input and then points
 * the hand tip where the player must tap, and OnClick handles those taps. Update paints on the
 * meihei texture while the mouse is held after onClickMeihei, and onPageChange hides the progress
 * views and hand tip between pages.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using System;
using UnityEngine.UI;
using Shapes;
using ObjectPool;
using DoCore.Extension;

public class SpaGameViewController : BaseView
{
	public Image eyeMaskToolLeft;
	public Image eyeMaskToolRight;
	/// <summary>
	/// Indexed by collider name minus one; the yaogao step fades child 0 in, and the acne step
	/// fades child 1 out and scales child 2 before fading it out.
	/// </summary>
	public Transform[] ances;
	/// <summary>
	/// Indexed by the tapped object's name "1" to "3" minus one in OnClick.
	/// </summary>
	public CollisionTriggerTool[] bitieTools;
	public SpriteRenderer heitou;
	public RenderTexturePainter meihei;
	public GameObject meiheiBottle;
	public GameObject meiheiBtn;
	public RectTransform handtips;
	public GameObject progress;
	public GameObject steamProgress;
	public GameObject leftEyeMask;
	public GameObject rightEyeMask;
	public SpriteRenderer redEyeLeft;
	public SpriteRenderer redEyeRight;
	/// <summary>
	/// Element 0 is the hand tip's start point and elements 1 to 3 the path it loops along in
	/// onClickMeihei.
	/// </summary>
	public Transform[] meiheiPos;

	/// <summary>
	/// An acne spot's count must reach 20 before it clears, so counting from 0 the 21st hover on
	/// one spot triggers the effect.
	/// </summary>
	float maxAcne = 20;
	/// <summary>
	/// Sized for seven spots indexed by collider name minus one; a name outside "1" to "7" or a
	/// non-numeric name throws.
	/// </summary>
	float[] acneCnts = new float[7];
	bool[] acneSucs = new bool[7];
	bool isDirtySuccess;


	bool leftDone;
	bool rightDone;
	bool leftSuc;
	bool rightSuc;

	/// <summary>
	/// Set while a yaogao fade runs, so other hovers are ignored until that fade completes.
	/// </summary>
	bool isAction;
	/// <summary>
	/// Set by onHoverBitie and cleared only in OnClick's delayed callback, so one bitie hover is
	/// handled per round.
	/// </summary>
	bool isBitieAction;
	bool[] yaogaoSuc = new bool[7];


	// Use this for initialization
	void Start () {


	}

	public void onHoverDirty(CollisionTriggerTool tool)
	{
		// Only the first hover fades dirt; later hovers do nothing, even on other colliders.
		if(!isDirtySuccess)
		{
			isDirtySuccess = true;
			SpriteRenderer render = tool.currentCollider.GetComponent<SpriteRenderer>();
			// Stopping earlier tweens keeps them from fighting the one-second fade to transparent.
			render.DOKill();
			render.DOFade(0,1);
		}
	}


	public void onPageChange(PageView page)
	{
		if(!page.HasNextPage())
		{
			SpapageManager.Instance.menuController.showDone();
		}
		progress.SetActive(false);
		steamProgress.SetActive(false);
		// The looping pulse is killed before hiding so it stops running on the hidden hand tip.
		handtips.DOKill();
		handtips.gameObject.SetActive(false);
	}

	public void onHoverEyeMask(CollisionTriggerTool tool)
	{
		print(tool.currentCollider.name);
		// One hover completes both eyes: it hides the tool image and its first child, swaps the
		// red-eye sprites for the two masks, and places the countdown at the left mask.
		if(leftDone && rightDone)
			return;
		leftDone = true;
		tool.GetComponent<Image>().enabled = false;
		rightDone = true;
		tool.transform.GetChild(0).GetComponent<Image>().enabled = false;

		redEyeLeft.enabled = false;
		redEyeRight.enabled = false;

		leftEyeMask.SetActive(true);
		rightEyeMask.SetActive(true);

		showCountDownForProgress(leftEyeMask.transform.position);
	}

	/// <summary>
	/// Shows five objects under progress child 1 in turn, child 4 down to child 0, one second each,
	/// while BlockLayer blocks input; after five seconds it stops the ticking, removes the block,
	/// rings the alarm and pulses the hand tip at pos.
	/// </summary>
	public void showCountDownForProgress(Vector3 pos)
	{
		progress.SetActive(true);
		AudioManager.Instance.PlayMusic("Spa/ticking");
		BlockLayer.Show("BlockLayer2");
		Sequence s = DOTween.Sequence();
		s.AppendCallback(()=>{
            progress.transform.GetChild(1).GetChild(4).gameObject.SetActive(true);
		}).AppendInterval(1).AppendCallback(()=>{
            progress.transform.GetChild(1).GetChild(4).gameObject.SetActive(false);
            progress.transform.GetChild(1).GetChild(3).gameObject.SetActive(true);
		}).AppendInterval(1).AppendCallback(()=>{
            progress.transform.GetChild(1).GetChild(3).gameObject.SetActive(false);
            progress.transform.GetChild(1).GetChild(2).gameObject.SetActive(true);
		}).AppendInterval(1).AppendCallback(()=>{
            progress.transform.GetChild(1).GetChild(2).gameObject.SetActive(false);
            progress.transform.GetChild(1).GetChild(1).gameObject.SetActive(true);
		}).AppendInterval(1).AppendCallback(()=>{
            progress.transform.GetChild(1).GetChild(1).gameObject.SetActive(false);
            progress.transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
		}).AppendInterval(1).AppendCallback(()=>{
            progress.transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
			AudioManager.Instance.StopMusicByPath("Spa/ticking");

			BlockLayer.Remove();
			AudioManager.Instance.PlaySoundEffect("Spa/alarm_clock");

			 handtips.transform.position = pos;
			 handtips.DOKill();
			 // A loop count of -1 with Yoyo pulses between the start scale and 1.1 until OnClick
			 // or onPageChange kills it.
			 handtips.DOScale(1.1f,0.5f).SetLoops(-1,LoopType.Yoyo);
			 handtips.gameObject.SetActive(true);

			 progress.SetActive(false);
		});

	}

	void OnClick(SpriteLayerInputManager.TouchEvent evt)
	{
		print(evt.pressObject.name);
		Transform trans = evt.pressObject.transform;
		// A "left" or "right" tap counts only after onHoverEyeMask set the done flag, and only
		// once; the object slides down and the matching eye-mask tool image is shown again.
		if(evt.pressObject.name == "left")
		{
			if(leftDone && !leftSuc)
			{
				leftSuc = true;
				handtips.gameObject.SetActive(false);
				handtips.transform.DOKill();
				AudioManager.Instance.PlaySoundEffect("Spa/vo/4");
				trans.DOLocalMoveY(-5,0.5f).OnComplete(()=>{
					eyeMaskToolLeft.enabled = true;
				});

			}
		}else if(evt.pressObject.name == "right")
		{
			if(rightDone && !rightSuc)
			{
				rightSuc = true;
				AudioManager.Instance.PlaySoundEffect("Spa/vo/4");
				trans.DOLocalMoveY(-5,0.5f).OnComplete(()=>{
					eyeMaskToolRight.enabled = true;
				});
			}
		}else if(evt.pressObject.name == "1"
		  		|| evt.pressObject.name == "2"
		  		|| evt.pressObject.name == "3")
		{
			// Scale is reset because the pulse may have left the object mid-scale.
			evt.pressObject.transform.DOKill();
			evt.pressObject.transform.localScale = Vector3.one;

			Sequence s = DOTween.Sequence();
			s.AppendInterval(0.5f).AppendCallback(()=>{
				AudioManager.Instance.PlaySoundEffect("Spa/wax_off");
				
				evt.pressObject.transform.GetChild(0).gameObject.SetActive(false);
				evt.pressObject.transform.GetChild(1).gameObject.SetActive(true);
				heitou.enabled = false;
			}).AppendInterval(0.5f)
			.AppendCallback(()=>{
				evt.pressObject.transform.GetChild(0).gameObject.SetActive(false);
				evt.pressObject.transform.GetChild(1).gameObject.SetActive(false);

				// Name "1" maps to bitieTools[0], which becomes draggable again with its drag
				// target shown; the tapped object is hidden with child 0 re-enabled so it is ready
				// for the next use.
				int idx = int.Parse(evt.pressObject.name);
				bitieTools[idx-1].SetDragEnable(true);
				bitieTools[idx-1].drager.dragTarget.gameObject.SetActive(true);
				evt.pressObject.SetActive(false);
				evt.pressObject.transform.GetChild(0).gameObject.SetActive(true);
				// Clearing this here lets onHoverBitie accept the next hover.
				isBitieAction = false;
				AudioManager.Instance.PlaySoundEffect("Spa/vo/10");
			});
			handtips.gameObject.SetActive(false);

		}
	}


	public void onHoverAcne(CollisionTriggerTool tool)
	{
		int idx = int.Parse(tool.currentCollider.name)-1;
		if(!acneSucs[idx])
		{
			if(acneCnts[idx] >= maxAcne)
			{
				acneSucs[idx] = true;
				AudioManager.Instance.PlaySoundEffect("Spa/pimple_squezz");
				ances[idx].GetChild(1).GetComponent<SpriteRenderer>().DOFade(0,1).OnComplete(()=>{
					// After the spot fades, one of three voice lines is played at random.
					GamePageManager.gamePageInstance.SetSounds(new string[]{"Spa/6","Spa/7","Spa/9"});
					GamePageManager.gamePageInstance.PlayRandomSound();
				});
				// Child 2 pops to full scale in 0.2 s and then fades out over one second.
				ances[idx].GetChild(2).DOScale(1,0.2f).OnComplete(()=>{
					ances[idx].GetChild(2).GetComponent<SpriteRenderer>().DOFade(0,1);
				});
			}else
			{
				acneCnts[idx] ++;
			}
		}
	}



	public void onHoverYaogao(CollisionTriggerTool tool)
	{
		if(isAction)
			return;
		int idx = int.Parse(tool.currentCollider.name)-1;
		if(!yaogaoSuc[idx])
		{
			yaogaoSuc[idx] = true;
			isAction = true;
			AudioManager.Instance.PlaySoundEffect("Spa/ointment");
			// Fading child 0 in over one second and then hiding the whole spot marks it done.
			ances[idx].GetChild(0).GetComponent<SpriteRenderer>().DOFade(1,1).OnComplete(()=>{
				ances[idx].gameObject.SetActive(false);
				isAction = false;
			});
		}
	}


	public void onHoverBitie(CollisionTriggerTool tool)
	{
		if(isBitieAction)
			return;
		isBitieAction = true;
		string s = tool.name;
		// The index comes from the tool's own name after its last 'e', e.g. bitie2 gives 1, which
		// selects child 1 of the hovered collider.
		int idx = int.Parse(s.Substring(s.LastIndexOf("e")+1))-1;
		Transform bunny = tool.currentCollider.transform.GetChild(idx);
		bunny.gameObject.SetActive(true);

		// The tool is sent back and disabled, and the collider's BoxCollider2D is turned off so
		// the same spot cannot be hit again; OnClick re-enables a tool chosen by the tapped name.
		tool.SetDragEnable(false);
		tool.drager.BackPosition();
		tool.drager.dragTarget.gameObject.SetActive(false);
		tool.currentCollider.GetComponent<BoxCollider2D>().enabled = false;
		showCountDownForProgress(bunny.position);
	}


	float maxBlackeye = 70;
	bool[] blackeyeSucs = new bool[2];
	int[] blackeyeCnts = new int[2];
	public void onHoverBlackEye(CollisionTriggerTool tool)
	{
		int idx = int.Parse(tool.currentCollider.name)-1;
		if(!blackeyeSucs[idx])
		{
			SpriteRenderer render = tool.currentCollider.GetComponent<SpriteRenderer>();

			// Each hover raises the count and fades alpha to 1 - count/70, e.g. 35 hovers give
			// 0.5; the hover after the 70th sets the done flag and snaps alpha to 0.
			if(blackeyeCnts[idx] < maxBlackeye)
			{
				blackeyeCnts[idx] ++;
				float value = blackeyeCnts[idx] / maxBlackeye;
				render.DOKill();
				render.DOFade(1 - value,0.1f);
			}else
			{
				blackeyeSucs[idx] = true;
				render.DOKill();
				render.DOFade(0,0);
			}
		}
	}


	float steamCnt;
	float maxSteam = 200;
	bool steamSuc;
	public void onHoverSteam(CollisionTriggerTool tool)
	{

		if(!steamSuc)
		{
			SpriteRenderer render = tool.currentCollider.GetComponent<SpriteRenderer>();

			// Same fade as the black eye but with a limit of 200, and the steamProgress fill
			// follows count/200, e.g. 50 hovers fill a quarter.
			if(steamCnt < maxSteam)
			{
				steamCnt ++;
				float value = steamCnt / maxSteam;
				render.DOKill();
				render.DOFade(1 - value,0.1f);

				steamProgress.SetActive(true);
				Image img = steamProgress.transform.GetChild(0).GetComponent<Image>();
				img.DOKill();
				img.DOFillAmount(value,0.1f);

			}else
			{
				steamSuc = true;
				render.DOFade(0,0);
			}
		}

	}

	/// <summary>
	/// Hides the fill bar; onHoverSteam shows it again on the next hover.
	/// </summary>
	public void onHoverOutSteam()
	{
		steamProgress.SetActive(false);
	}



	float freckleCnt;
	float maxFreckle = 70;
	bool freckleSuc;
	public void onHoverFreckle(CollisionTriggerTool tool)
	{

		if(!freckleSuc)
		{
			SpriteRenderer render = tool.currentCollider.GetComponent<SpriteRenderer>();

			// One counter is shared by all freckle colliders, so whichever sprite is hovered is
			// faded to the shared value.
			if(freckleCnt < maxFreckle)
			{
				freckleCnt ++;
				float value = freckleCnt / maxFreckle;
				render.DOKill();
				render.DOFade(1 - value,0.1f);

			}else
			{
				render.DOKill();
				render.DOFade(0,0);
				freckleSuc = true;
			}
		}

	}


	//调色
	bool isMeiHeiCanPaint;
	/// <summary>
	/// Enables painting in Update, shows the bottle, and loops the hand tip along meiheiPos 1 to 3
	/// over four seconds per pass.
	/// </summary>
	public void onClickMeihei()
	{
		isMeiHeiCanPaint = true;
		meiheiBottle.SetActive(true);


		handtips.gameObject.SetActive(true);
		handtips.position = meiheiPos[0].position;
		handtips.DOPath(new Vector3[]{meiheiPos[1].position,meiheiPos[2].position,meiheiPos[3].position},4,PathType.Linear,PathMode.Full3D,10).SetLoops(-1,LoopType.Restart);
	}

	bool isPlayMeiheiSound;
	bool isPainted;
	void Update()
	{
		if(isMeiHeiCanPaint)
		{
			if(Input.GetMouseButton(0))
			{
				// Once any press hits the meihei layer, isPainted stays true and drawing follows
				// the cursor even off that area until release.
				Collider2D[] col = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition),1 << LayerMask.NameToLayer("meihei"), -100, 100);
				if(col.Length > 0)
				{
					print("123");
					isPainted = true;
				}
				if(isPainted)
				{
					meihei.Drawing(Input.mousePosition, null);
				}
				meiheiBottle.SetActive(false);
			}else if(Input.GetMouseButtonUp(0))
			{
				// The first release over the meihei area shows meiheiBtn; isPlayMeiheiSound keeps
				// that from repeating.
				meihei.EndDraw();
				if(isPainted)
				{
					handtips.gameObject.SetActive(false);
					handtips.DOKill();
					isPainted = false;
				}
				Collider2D[] col = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition),1 << LayerMask.NameToLayer("meihei"), -100, 100);
				if(col.Length > 0 && !isPlayMeiheiSound)
				{
					isPlayMeiheiSound = true;

					meiheiBtn.SetActive(true);
				}

			}
		}
	}

}
