/*
 * Tapping the logo plays a music clip and a hit sound and runs a squash-and-stretch bounce around
 * the x scale captured in Start.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class LogoController : MonoBehaviour , IPointerClickHandler {
	float m_sc ;
	// Use this for initialization
	void Start () {
		m_sc = this.transform.localScale.x;
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		// A disabled behaviour gets no pointer events, so taps are ignored until OnComplete
		// re-enables it.
		this.enabled = false;
		AudioManager.Instance.PlayMusic("Home/femalelogo0011" , 1.0f , false , true);
		Sequence tSequence = DOTween.Sequence();
		/// 说明：Append的作用是每个动画按顺序连续执行
		tSequence.Append(this.transform.DOScale(new Vector3(m_sc+0.05f , m_sc - 0.05f ,1) , 0.15f));
		tSequence.Append(this.transform.DOScale(new Vector3(m_sc-0.05f , m_sc +0.05f,1), 0.2f));
		tSequence.Append(this.transform.DOScale(new Vector3(m_sc , m_sc ,1), 0.15f));
		
		tSequence.Play();
		
		tSequence.OnComplete(delegate{
			this.enabled = true;
		});
		
		AudioManager.Instance.PlaySoundEffect("Home/logohit" , 1f);
	}
}
