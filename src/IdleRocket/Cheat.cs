/*
 * Holds references to the game and its context; its Update body is empty.
 */
using UnityEngine;

namespace IdleRocket {
  public class Cheat: MonoBehaviour {
    public IdleRocketGame game;
    public IdleRocketGameContext gameContext;

    private void Update() {
    }
  } // class
} // namespace
