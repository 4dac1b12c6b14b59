/*
 * Each time the object is enabled, it waits until the end of that frame. Then it reads either the
 * player's or the enemy's rank and score strings from the scene's DataProvider and passes them to
 * RankVisual.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


public class RankVisualHUDBattle : MonoBehaviour
{
	public RankVisual rank;
	public bool isPlayer = false;
	public bool showScore =false;
	public bool showScoreOnlyInElite = false;
	void OnEnable()
	{
		StartCoroutine(putRank());
	}

	private IEnumerator putRank()
	{
		yield return new WaitForEndOfFrame();
		DataProvider dataProvider = FindObjectOfType(typeof(DataProvider)) as DataProvider;
		if (dataProvider == null)
			throw new Exception("DataProvider not found");

		string rankValue;
		string elo_value;
		if (isPlayer)
		{
			rankValue = dataProvider.PlayerRank;
			elo_value = dataProvider.PlayerElo;
		}
		else
		{
			rankValue = dataProvider.EnemyRank;
			elo_value = dataProvider.EnemyElo;
		}
		// The rank string must parse as an integer, because int.Parse throws otherwise.
		rank.init(int.Parse(rankValue), showScore, elo_value, showScoreOnlyInElite);
	}
}
