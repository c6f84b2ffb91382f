/*
 * A board slot that takes dropped hex tiles and swaps them. OnDrop first refuses a drop when this
 * slot's hex is fixed or has no cell data, or when hint mode is on. Otherwise it sends this slot's
 * current hex to the cell the dragged hex came from, parents the dragged hex here and clears the
 * shared BoardHex.draggingHex. After every accepted drop it asks the game board whether the level
 * is finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BoardCell : MonoBehaviour, IDropHandler {
	public Image background;
	public BoardHex boardHex;
	public CellInfo cellInfo;

	public int cellColumn;
	public int cellRow;

	public int cellIndex;

	public Dictionary<LineDirectionType, BoardCell> neighbours = new Dictionary<LineDirectionType, BoardCell>();

	/// <summary>
	/// A null CellInfo marks a slot with no tile: its background and hex object are hidden instead
	/// of initialised.
	/// </summary>
	public void Init(CellInfo ci) {
		cellInfo = ci;
		if (ci != null) {
			boardHex.initHex(ci);
		} else {
			background.enabled = false;
			boardHex.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Slots without cell or hex data count as solved, so they never hold back the finish check.
	/// </summary>
	public bool isSolved() {
		if (boardHex.cellInfo == null)
			return true;
		if (boardHex.cellInfo.hexInfo == null)
			return true;
		bool isSolved = boardHex.CheckCellSolved();
		return isSolved;
	}

	public void OnDrop(PointerEventData eventData) {
		if (CheckFixedOrHint()) return;

		if (BoardHex.draggingHex != null) {
			if (CheckForRotateNoMove()) {
				return;
			}
			// This call must come first: it reads draggingHex and this cell's old boardHex, and
			// the next call overwrites both.
			CheckAndSetParentForCurHex();
			SetParentForAnotherHex();
		}

		if (Singleton<GameBoard>.inst.CheckForFinish()) {
			Singleton<GameView>.inst.FinishGame();
		}
	}

	bool CheckFixedOrHint() {
		return (boardHex != null && (boardHex.cellInfo == null || (boardHex.cellInfo.hexInfo != null && boardHex.cellInfo.hexInfo.@fixed))) || Singleton<GameView>.inst.hintMode;
	}

	bool CheckForRotateNoMove() {
		return boardHex != null && boardHex.cellInfo.hexInfo != null && boardHex.cellInfo.hexInfo.rotationType == RotationType.RotateNoMove;
	}

	void CheckAndSetParentForCurHex() {
		if (boardHex != null) {
			// If the source cell has no hex recorded, this cell's hex is left where it is.
			if (BoardHex.draggingHex.transform.parent.GetComponent<BoardCell>().boardHex == null) {
				return;
			}
			boardHex.background.rectTransform.SetParent(BoardHex.draggingHex.background.rectTransform.parent);

			BoardHex.draggingHex.transform.parent.GetComponent<BoardCell>().boardHex = boardHex;

			boardHex.transform.localPosition = Vector3.zero;

			boardHex.CheckHighLight();
			boardHex.CheckNeighboursHighLight();
			boardHex.highlight.enabled = false;
		}
	}

	void SetParentForAnotherHex() {

		BoardHex.draggingHex.background.rectTransform.SetParent(background.rectTransform);

		boardHex = BoardHex.draggingHex;
		boardHex.transform.localPosition = Vector3.zero;
		BoardHex.draggingHex = null;

		boardHex.CheckHighLight();
		boardHex.CheckNeighboursHighLight();
	}
}
