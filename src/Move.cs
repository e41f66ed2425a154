/*
 * Holds one word placement with its cell x and y, score and direction; GetJsonObj writes these
 * under the keys LocalNotifHandler reads from a bot-move payload.
 */
using UnityEngine;

[System.Serializable]
public class Move
{
	string word;
	int x,y;
	int score;
	bool isAcross;


	public Move()
	{

	}

	public string Word
	{
		get{ return word; }
		set{ word = value; }
	}

	public int X
	{
		get{ return x; }
		set{ x = value; }
	}

	public int Y
	{
		get{ return y; }
		set{ y = value; }
	}

	public int Score
	{
		get{ return score; }
		set{ score = value; }
	}
		
	public bool IsAcross
	{
		get{ return isAcross; }
		set{ isAcross = value; }
	}

	public JSONObject GetJsonObj()
	{
		JSONObject data = new JSONObject();
		data.AddField("word",word);
		data.AddField("x",x);
		data.AddField("y",y);
		data.AddField("score",score);
		data.AddField ("isAcross", isAcross);
		return data;
	}
}
