/*
 * Plays one of eight animation states on the armature, picked with Random.Range over the whole
 * array and started from time 0 on layer 0; onCallback picks another.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class ShootPlayerController : MonoBehaviour
{
    public Bones2D.Armature player;
    private string[] aniNames=new string[]{
        "dakuabu","dakuangu-zhan","zhan-dakabu","end","1","2","3","4"
    };

    public void onCallback(string str){
        playAni();
    }

    public void playAni(){
        int r= UnityEngine.Random.Range(0,aniNames.Length);
        player.animator.Play(aniNames[r],0,0);
    }

	void Start () {
		
	}
	
	void Update () {
		
	}
}
