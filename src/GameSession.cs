/*
 * Holds the score, difficulty, timing and match identifiers that every game session shares, plus a
 * static active-session slot that subclasses read through their own typed ActiveGame. Score
 * changes go through the add, undo and reset methods, and finishGame sends the final score only
 * while a multiplayer match is in progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

using Firebase;
using Firebase.Analytics;

//every game session has GameSession as it's parent, with little more than score noted
public class GameSession
{
  //Singletonness
  static GameSession _activeGame;
  public static GameSession ActiveGame
  {
    get
    {
      return _activeGame;
    }
    set
    {
      _activeGame = value;
    }
  }
  #region Score
  float scoreDrop = 10;
  float scoreDropDefault = 10;
  float scoreClear = 10;
  float scoreClearDefault = 10;
  public float score = 0;

  public int difficulty = 0;
  public int difficultyDefault = 0;
  #endregion

  public float roundTime = 300;  //five minutes
  public float roundTimeDefault = 300;  //five minutes

  public bool multiplayer = false;
  public string gameId = "";//skillz.game_id
  public string playerId = "";//skillz.player_id (public skillz uuid for each account)
  public string entryId = "";//skillz.match_id (match uuid used to group players in the same match)
  public void updateFromJson(Dictionary<string, System.Object> data)
  {
    gameId = Tools.parseJson<string>("game", data, gameId);
    playerId = Tools.parseJson<string>("player", data, playerId);
    entryId = Tools.parseJson<string>("entry", data, entryId);
  }

  /// <summary>
  /// Values of zero or below fall back to the defaults, so passing 0 keeps scoreClear and scoreDrop
  /// at 10.
  /// </summary>
  public void addParamDifficulty(int difficulty, float scoreDrop, float scoreClear)
  {
    this.difficulty = difficulty > 0 ? difficulty : difficultyDefault;
    this.scoreClear = scoreClear > 0 ? scoreClear : scoreClearDefault;
    this.scoreDrop = scoreDrop > 0 ? scoreDrop : scoreDropDefault;
  }
  public void addParam(string playerId, string entryId)
  {
    this.playerId = playerId;
    this.entryId = entryId;
  }

  public void finishGame()
  {
    if (MultiplayerModel.IsMatchInProgress())
    {
      MultiplayerModel.ReportScore(score);
    }
  }
  /// <summary>
  /// Example: with scoreClear at 10, clearing 3 cells adds 30.
  /// </summary>
  public void addClear(int cells)
  {
    score += scoreClear * cells;
  }

  public void addDrop(int cells)
  {
    score += scoreDrop * cells;
  }

  /// <summary>
  /// Restores a score the caller saved earlier rather than reversing the last change.
  /// </summary>
  public void undoScore(float prevScore)
  {
    score = prevScore;
  }

  public virtual void resetScore()
  {
    score = 0;
  }

  public static bool appInForeground = true;
}
