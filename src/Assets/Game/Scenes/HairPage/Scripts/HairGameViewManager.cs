/*
 * Runs the steps of a hair-care scene: wiping the dirty layer, wetting and drying, applying and
 * fading a coated layer, combing out messy strands, picking a style and colour, headwear and
 * perfume. Hover callbacks from CollisionTriggerTool raise per-area counters and fade sprites by
 * how far each counter has come toward its cap. The progress bar drives the next-button through
 * HairPageManager. Once a style sprite has loaded, isRepleaceHairStyle is set and the earlier-step
 * handlers that check it return early. Style and colour together pick a sprite number, and the
 * paths of the loaded sprites are saved through GameDataManager.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Coffee.UIExtensions;

using DG.Tweening;


[Serializable]
public class HairGameViewManager : BaseView
{
	public GameObject hand_xifasu, xifasu, hufasu, hand_hufasu, water;
	public Transform messy_hair;
	public SpriteRenderer dirty, headWear;
	public Image messyHairComb;
	public GameObject[] unableTools;
	public RectTransform _colorComb;
	public Image _colorCombColor;
	public GameObject handTips;
	public Image progress;
	public SpriteRenderer hair_hou, hair_qian;
	public Transform bubbleContiner;
	public Transform hufasuContainer;

	/// <summary>
	/// One counter shared by every dirty-hair collider, capped at maxCnt, so the whole dirty layer
	/// clears after 70 hovers in total, not 70 per area.
	/// </summary>
	private int dirtyHairCnt;

	/// <summary>
	/// Set by the first dirty-hair hover and cleared by the dryer, so each of the two sprite swap
	/// sequences runs once per wet/dry cycle.
	/// </summary>
	private bool isWet = false;


	private int m_hairStyle = 5;

	/// <summary>
	/// A float, so count/maxCnt divisions give a fraction without a cast.
	/// </summary>
	private float maxCnt = 70;
	/// <summary>
	/// One hover count per coated area; collider names "1" to "5" map to indexes 0 to 4.
	/// </summary>
	private int[] hufasuCnt = new int[5];
	/// <summary>
	/// One hover count per messy-hair area; collider names "1" to "6" map to indexes 0 to 5, each
	/// capped at 35.
	/// </summary>
	private int[] messyHairCnt = new int[6];


	protected override void PreLoadComplete()
	{

		base.PreLoadComplete();

	}

	public void onHideDirty()
	{
		dirty.DOFade(0, 0);
	}

	public void showProgress()
	{
		progress.transform.parent.gameObject.SetActive(true);
	}

	public void hideProgress()
	{
		progress.transform.parent.gameObject.SetActive(false);
	}


	public void onChangePage(PageView page)
	{
		// The checks are cumulative, so jumping to a later page also applies the clean-up of every
		// earlier page.
		int index = page.currentPage;
		if (index >= 3)
		{//搓光
			onHideDirty();
		}
		if (index >= 1)
		{//洗发水
			// GetComponentInChildren<Transform>() returns the container's own Transform, and
			// enumerating a Transform walks its direct children, so this destroys each spawned
			// child.
			foreach (Transform item in bubbleContiner.GetComponentInChildren<Transform>())
			{
				GameObject.Destroy(item.gameObject);
			}
		}
		if (index >= 2)
		{//护发素
			foreach (Transform item in hufasuContainer.GetComponentInChildren<Transform>())
			{
				GameObject.Destroy(item.gameObject);
			}
		}
		if (index >= 3)
		{
			// Before a style is picked, the three dirty children are reset to full alpha with only
			// the first one visible.
			if (!isRepleaceHairStyle)
			{
				for (int i = 0; i < 3; i++)
				{
					var sp = dirty.transform.GetChild(i).GetComponent<SpriteRenderer>();
					sp.enabled = i == 0;
					sp.DOFade(1, 0);
				}
			}

			foreach (var sp in messy_hair.GetComponentsInChildren<SpriteRenderer>())
			{
				sp.DOFade(0, 0);
			}
		}

		if (index >= 4)
		{//发行
			for (int i = 0; i < 3; i++)
			{
				dirty.transform.GetChild(i).gameObject.SetActive(false);
			}

			hair_hou.gameObject.SetActive(true);

			// Only styles 1, 3 and 4 have a front layer, matching the checks in the style and
			// colour handlers.
			hair_qian.gameObject.SetActive(_chooseStyle == 3 || _chooseStyle == 1 || _chooseStyle == 4);
		}

		// The hand hint is shown only on page 5 and is hidden again when perfume use starts.
		handTips.gameObject.SetActive(index == 5);

		{
			// Runs on every page change, so no tool hand stays out when leaving a page.
			xifasu.SetActive(false);
			hufasu.SetActive(false);
			hand_hufasu.transform.DOScale(0, 0.5f);
			hand_xifasu.transform.DOScale(0, 0.5f);
		}


		HairPageManager.Instance.uiController.hideSidebar();
	}

	public void onNextClick(GameObject btn)
	{
		btn.SetActive(false);

	}


	public void onHairWashClick()
	{
		if (isRepleaceHairStyle)
		{
			return;
		}
		hand_xifasu.transform.DOScale(1, 0.5f);
		hand_hufasu.transform.DOScale(0, 0.5f);
		xifasu.SetActive(true);
		hufasu.SetActive(false);

		AudioManager.Instance.PlaySoundEffect("Hair/vo/1");
	}

	public void onHoverHairDirty(CollisionTriggerTool tool)
	{
		if (isRepleaceHairStyle)
		{
			return;
		}

		print(tool.currentCollider.name);
		if (dirtyHairCnt < maxCnt)
		{
			dirtyHairCnt++;
			// Example: the 35th hover gives 35/70 = 0.5, so the touched sprite fades to alpha 0.5.
			var percent = (float)dirtyHairCnt / maxCnt;

			var sp = tool.currentCollider.GetComponent<SpriteRenderer>();
			// Killing the running fade first keeps rapid hovers from stacking tweens on the same
			// sprite.
			sp.DOKill();
			sp.DOFade(1 - percent, 0.1f);

			xifasu.SetActive(false);

			if (!isWet)
			{
				isWet = true;

				var hair = tool.currentCollider.transform;

				var seq = DOTween.Sequence();

				// After one second only children named "2" are shown, and after another second
				// only those named "3".
				seq.AppendInterval(1).AppendCallback(() =>
				{
					foreach (var item in hair.GetComponentsInChildren<SpriteRenderer>())
					{
						item.enabled = item.name == "2";
						water.GetComponent<SpriteRenderer>().enabled = true;
					}
				}).AppendInterval(1).AppendCallback(() =>
				{
					foreach (var item in hair.GetComponentsInChildren<SpriteRenderer>())
					{
						item.enabled = item.name == "3";

						water.GetComponent<SpriteRenderer>().enabled = true;
					}
				});
			}
		}
	}

	public void onClickHufashu()
	{
		if (isRepleaceHairStyle)
		{
			return;
		}

		hand_hufasu.transform.DOScale(1, 0.5f);
		hand_xifasu.transform.DOScale(0, 0.5f);
		AudioManager.Instance.PlaySoundEffect("Hair/vo/3");
		hufasu.SetActive(true);
	}

	public void onShowerClick()
	{
		hand_hufasu.transform.DOScale(0, 0.5f);
		hand_xifasu.transform.DOScale(0, 0.5f);
		xifasu.SetActive(false);
		hufasu.SetActive(false);
	}


	public void onHoverHufasu(CollisionTriggerTool tool)
	{

		// Throws if a collider name is not a number from 1 to 5.
		var index = int.Parse(tool.currentCollider.name) - 1;
		if (hufasuCnt[index] < maxCnt)
		{
			hufasuCnt[index]++;
			var percent = (float)hufasuCnt[index] / maxCnt;

			var sp = tool.currentCollider.GetComponent<SpriteRenderer>();
			sp.DOKill();
			sp.DOFade(percent, 0.1f);
		}

		hufasu.GetComponent<SpriteRenderer>().DOKill();
		float allCnt = 0;
		foreach (var item in hufasuCnt)
		{
			allCnt += item;
		}
		// The layer fades as the summed counts rise; when all five areas reach 70, 350/70/5 = 1,
		// so alpha reaches 0.
		hufasu.GetComponent<SpriteRenderer>().DOFade(1 - (allCnt / maxCnt) / hufasuCnt.Length, 0.1f);
	}

	public void hand_hufasu_tool_end(CollisionTriggerTool tool)
	{
		foreach (var collider in tool.colliders)
		{
			var sp = collider.GetComponent<SpriteRenderer>();
			sp.DOKill();
			// Each coated area waits 2 seconds, then fades out over 2 seconds.
			sp.DOFade(0, 2).SetDelay(2f);

			// The layer snaps back to full alpha and is deactivated when that zero-length tween
			// completes.
			hufasu.GetComponent<SpriteRenderer>().DOFade(1, 0).OnComplete(() =>
			{
				hufasu.SetActive(false);
			});
		}
	}

	public void onHoverHairDryer(CollisionTriggerTool tool)
	{
		if (isRepleaceHairStyle)
		{
			return;
		}

		// Does nothing unless the hair is wet, so drying runs once per wetting.
		if (isWet)
		{
			isWet = false;
			var hair = tool.currentCollider.transform;

			var seq = DOTween.Sequence();

			seq.AppendInterval(1).AppendCallback(() =>
			{
				foreach (var item in hair.GetComponentsInChildren<SpriteRenderer>())
				{
					item.enabled = item.name == "2";
					water.GetComponent<SpriteRenderer>().enabled = true;
				}
			}).AppendInterval(1).AppendCallback(() =>
			{
				foreach (var item in hair.GetComponentsInChildren<SpriteRenderer>())
				{
					// Back to the children named "1", the state before wetting.
					item.enabled = item.name == "1";
					water.GetComponent<SpriteRenderer>().enabled = true;
				}

				water.SetActive(false);

				// 显示有色的乱头发
				foreach (var item in messy_hair.GetComponentsInChildren<SpriteRenderer>())
				{
					item.DOFade(1, 0.5f);
				}

				messyHairComb.DOColor(Color.white, 0.2f);
				// Combing only becomes possible after drying, because the comb's drag is switched
				// on here.
				messyHairComb.transform.parent.GetComponent<UGUIDrag>().enabled = true;
			});
		}
	}

	public void onHoverMessyHair(CollisionTriggerTool tool)
	{
		if (isRepleaceHairStyle)
		{
			return;
		}

		var index = int.Parse(tool.currentCollider.name) - 1;
		// Each area takes 35 hovers; after that, further hovers deactivate the area.
		if (messyHairCnt[index] < 35)
		{
			messyHairCnt[index]++;
			var percent = (float)messyHairCnt[index] / 35.0f;

			var sp = tool.currentCollider.GetComponent<SpriteRenderer>();
			sp.DOKill();
			sp.DOFade(1 - percent, 0.1f);
		}
		else
		{
			tool.currentCollider.gameObject.SetActive(false);
		}

		progress.DOKill();
		float cnt = 0;
		foreach (var item in messyHairCnt)
		{
			cnt += item;
		}
		// Six areas of 35 give 210 counts in all; 208 counts (0.9905) passes the 0.99 threshold
		// and shows the next button, while 207 (0.9857) does not.
		var progressValue = cnt / (messyHairCnt.Length * 35);
		progress.DOFillAmount(progressValue, 0.1f);

		if (progressValue > 0.99f)
		{
			HairPageManager.Instance.menuController.showNextBtn();
		}
	}

	private int _chooseStyle = 0;
	private bool _styleSuc = false;
	private bool isPlayHairSound = false;

	public void onClickHairStyle()
	{
		HairPageManager.Instance.uiController.showHairStyle();
	}

	public void onHairStyleItemClick(RectTransform item)
	{

		// The number after the last underscore in the item name is the style; suffix 0 maps to
		// style 6.
		_chooseStyle = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
		if (_chooseStyle == 0)
		{
			_chooseStyle = 6;

		}
		print("choose hair style:" + _chooseStyle);

		_styleSuc = false;
		// Applies the style right away; the tool argument is not used by the handler.
		onHoverHairStyleComb(null);

		// The voice line plays only on the first style pick.
		if (!isPlayHairSound)
		{
			AudioManager.Instance.PlaySoundEffect("Hair/vo/7");
			isPlayHairSound = true;
		}

		HairPageManager.Instance.menuController.showNextBtn();
	}

	private int hairStyleCnt = 0;

	private bool isRepleaceHairStyle = false;
	public void onHoverHairStyleComb(CollisionTriggerTool tool)
	{

		// Six colour sprites per style, and colour 1 is the base; for example, style 3 starts at
		// sprite 13.
		var path = "Assets/Game/Scenes/HairPage/Sprites/hair_hou/" + ((_chooseStyle - 1) * 6 + 1) + ".png";
		StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(path, sp =>
				{
					dirty.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
					hair_hou.gameObject.SetActive(true);
					hair_hou.sprite = sp;
					GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair, path);
					// From here on, the earlier-step handlers that check this flag return early.
					isRepleaceHairStyle = true;

					HairPageManager.Instance.quanpingsmallParticle.Play();
					AudioManager.Instance.PlaySoundEffect("UI/shiny");

					// Switches off each tool's button, touch scaling and drag, skipping any
					// component the object lacks.
					foreach (var item in unableTools)
					{
						var btn = item.GetComponent<ToolIconButton>();
						if (btn != null)
						{
							btn.enabled = false;
						}

						var touch = item.GetComponent<UITouchScale>();
						if (touch != null)
						{
							touch.enabled = false;
						}

						var drager = item.GetComponent<UGUIDrag>();
						if (drager != null)
						{
							drager.enabled = false;
						}
					}
				}));

		m_hairStyle = _chooseStyle - 1;

		// Front-layer index: style 1 gives 1, style 3 gives 2, and style 4 gives 3, each with six
		// colour sprites.
		if (_chooseStyle == 1 || _chooseStyle == 3 || _chooseStyle == 4)
		{
			var idx = 1;
			if (_chooseStyle == 3)
			{
				idx = 2;
			}
			if (_chooseStyle == 4)
			{
				idx = 3;
			}
			var qianPath = "Assets/Game/Scenes/HairPage/Sprites/hair_qian/" + ((idx - 1) * 6 + 1) + ".png";
			StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(qianPath, spt =>
			{
				hair_qian.sprite = spt;
				hair_qian.gameObject.SetActive(true);
				GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair_f, qianPath);
			}));
		}
		else
		{
			hair_qian.gameObject.SetActive(false);
			// Clears the saved front-layer path for styles that have no front layer.
			GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair_f, null, false);
		}

	}

	public void onClickHairColor()
	{
		HairPageManager.Instance.uiController.showHairColor();
		AudioManager.Instance.PlaySoundEffect("Hair/vo/8");
	}

	private bool isColorComb;
	public void onHoverHairColorComb(CollisionTriggerTool tool)
	{
		// Guards against a second hover starting another comb sequence while one is running.
		if (!isColorComb)
		{
			isColorComb = true;
			tool.SetDragEnable(false);
			var comb = tool.drager.dragTarget;
			var seq = DOTween.Sequence();

			// GetComponentsInChildren includes the first child itself, so the comb moves there
			// first and then to each nested point, taking 0.7 seconds per point.
			foreach (var item in tool.currentCollider.transform.GetChild(0).GetComponentsInChildren<Transform>())
			{
				seq.Append(comb.DOMove(item.position, 0.5f)).AppendInterval(0.2f);
			}

			seq.AppendCallback(() =>
			{
				isColorComb = false;
				var sp = tool.currentCollider.transform.GetChild(0).GetComponent<SpriteRenderer>();
				// Example: style 3 with colour 2 loads sprite (3-1)*6+2 = 14.
				var path = "Assets/Game/Scenes/HairPage/Sprites/hair_hou/" + ((_chooseStyle - 1) * 6 + _colorIndex) + ".png";
				StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(path, spt =>
				{
					hair_hou.sprite = spt;
					GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair, path);
					isRepleaceHairStyle = true;

					HairPageManager.Instance.popupParticle.Play();
					AudioManager.Instance.PlaySoundEffect("UI/shiny");
				}));

				{
					if (_chooseStyle == 3 || _chooseStyle == 1 || _chooseStyle == 4)
					{
						var idx = 1;
						if (_chooseStyle == 3)
						{
							idx = 2;
						}
						if (_chooseStyle == 4)
						{
							idx = 3;
						}
						hair_qian.gameObject.SetActive(true);
						var qianPath = "Assets/Game/Scenes/HairPage/Sprites/hair_qian/" + ((idx - 1) * 6 + _colorIndex) + ".png";
						StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(qianPath, spt =>
						{
							hair_qian.sprite = spt;
							GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair_f, qianPath);
						}));
					}
					else
					{
						hair_qian.gameObject.SetActive(false);
						GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair_f, null, false);
					}
				}

				// Removing before adding keeps the return handler attached only once.
				tool.drager.OnTweenOverAction -= onHairCombToolBack;
				tool.drager.OnTweenOverAction += onHairCombToolBack;
				tool.drager.BackPosition();
			});
			seq.Play();

			isColorComb = true;
			// Shows the done control as soon as combing starts, not when it ends.
			HairPageManager.Instance.menuController.showDone();
		}
	}

	/// <summary>
	/// Runs when the comb finishes returning: drag is switched back on, the colour comb is
	/// re-anchored, and the handler detaches itself.
	/// </summary>
	void onHairCombToolBack(UGUIDrag drag)
	{
		CollisionTriggerTool colliderTool = drag.GetComponent<CollisionTriggerTool>();
		colliderTool.SetDragEnable(true);

		_colorComb.anchoredPosition = new Vector2(0, 0);

		colliderTool.drager.OnTweenOverAction -= onHairCombToolBack;
	}

	private int _colorIndex = 1;
	public void onClickHairColorItem(RectTransform item)
	{
		// The item-name suffix is the colour; 0 maps to 1.
		var idx = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
		if (idx == 0)
		{
			idx = 1;
		}
		_colorIndex = idx;

		var sptPath = "Assets/Game/Scenes/HairPage/Sprites/comb_color/" + _colorIndex + ".png";
		StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(sptPath, spt =>
		{
			_colorCombColor.sprite = spt;
			_colorCombColor.gameObject.SetActive(true);
		}));

		_colorComb.DOKill();
		// Jumps to the anchor origin with power 80, 3 jumps, over 2 seconds.
		_colorComb.DOJumpAnchorPos(new Vector2(0, 0), 80, 3, 2);

		// Seventeen clips are set as the pool for one random pick.
		GamePageManager.gamePageInstance.SetSounds(new string[]
		{
			"Hair/random/1",
			"Hair/random/2",
			"Hair/random/3",
			"Hair/random/4",
			"Hair/random/5",
			"Hair/random/6",
			"Hair/random/7",
			"Hair/random/8",
			"Hair/random/9",
			"Hair/random/10",
			"Hair/random/11",
			"Hair/random/12",
			"Hair/random/13",
			"Hair/random/14",
			"Hair/random/15",
			"Hair/random/16",
			"Hair/random/17",
		});
		GamePageManager.gamePageInstance.PlayRandomSound();
	}



	public void onClickHeadwear()
	{
		HairPageManager.Instance.uiController.showHeadwearIcon();
		AudioManager.Instance.PlaySoundEffect("Hair/vo/9");
	}

	public void onChangeHeadwear(RectTransform item)
	{
		// The suffix is shifted by one, so a suffix of -1 gives 0 and hides the headwear; suffix 0
		// loads sprite 1.
		var idx = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1)) + 1;

		if (idx == 0)
		{
			headWear.gameObject.SetActive(false);
			return;
		}

		StartCoroutine(WFrame.AssetKit.LoadSpriteAsync("Assets/Game/Scenes/HairPage/Sprites/headwear/" + (idx) + ".png",
		sp =>
		{
			headWear.sprite = sp;
			headWear.gameObject.SetActive(true);

			GamePageManager.gamePageInstance.SetSounds(new string[] {
				"Hair/random/1" ,
				"Hair/random/2" ,
				"Hair/random/3" ,
				"Hair/random/4" ,
				"Hair/random/5" ,
				"Hair/random/6" ,
				"Hair/random/7" ,
				"Hair/random/8" ,
				"Hair/random/9" ,
				"Hair/random/10"
			});

			GamePageManager.gamePageInstance.PlayRandomSound();

			HairPageManager.Instance.quanpingsmallParticle.Play();
			AudioManager.Instance.PlaySoundEffect("UI/shiny");
		}));
	}

	public Particle2DSystem[] perfumeParticles;

	public void onPerfumeStart()
	{
		handTips.gameObject.SetActive(false);
	}

	public void onPerfumeEnd(int idx)
	{
		// idx must be a valid index into perfumeParticles.
		perfumeParticles[idx].Play();
		AudioManager.Instance.PlaySoundEffect("UI/shiny");
	}
}
