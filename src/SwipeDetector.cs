using UnityEngine;
using System;

public enum SwipeType { LEFT, RIGHT, UP, DOWN }

/// <summary>
/// Raises OnSwipeEvent when a touch ends at least minSwipeDistance from where it began, with the
/// direction of the longer axis.
/// </summary>
public class SwipeDetector : MonoBehaviour {

	public delegate void OnSwipeEventHandler(SwipeType swipe);
	public event OnSwipeEventHandler OnSwipeEvent;

	public static SwipeDetector Instance;

	public float minSwipeDistance = 100f;

	private Vector2 startPosition;

	void Awake() {
		Instance = this;
	}

	void Update() {
		foreach (Touch touch in Input.touches) {
			if (touch.phase == TouchPhase.Began) {
				startPosition = touch.position;
			} else if (touch.phase == TouchPhase.Ended) {
				Vector2 swipe = touch.position - startPosition;
				if (Math.Abs(swipe.x) < minSwipeDistance && Math.Abs(swipe.y) < minSwipeDistance || OnSwipeEvent == null) {
					continue;
				}
				if (Math.Abs(swipe.x) > Math.Abs(swipe.y)) {
					OnSwipeEvent(swipe.x < 0 ? SwipeType.LEFT : SwipeType.RIGHT);
				} else {
					OnSwipeEvent(swipe.y < 0 ? SwipeType.DOWN : SwipeType.UP);
				}
			}
		}
	}
}
