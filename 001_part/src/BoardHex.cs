/*
 * A hex tile's on-screen view and its input handling. initHex picks a background sprite from the
 * tile's fixed flag and rotation type, then lays out six direction line images whose sprites are
 * fetched by reflection from fields named after enum values. A tap or long press rotates the lines
 * by 60 degrees through RotateToAngle, whose completion callback refreshes this tile's and its
 * neighbours' highlights and checks whether the board is finished. Dragging moves the tile under
 * the pointer and shares the static draggingHex and GameBoard.inst.isDragging with hovered tiles.
 * A hint puts the tile into its solution state by rotating it to Top, fixing it, or swapping it
 * with another board cell's hex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Extensions;

public class BoardHex : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public Image background;

    /// <summary>
    /// A null cellInfo means the tile shows no background at all; a cellInfo with a null hexInfo is
    /// an empty cell with a transparent empty sprite.
    /// </summary>
    public CellInfo cellInfo;

    public Sprite backgroundEmpty;
    public Sprite backgroundNormal;
    public Sprite backgroundFreeze;
    public Sprite backgroundRotate;
    public Sprite backgroundRotateFreeze;
    public Sprite backgroundRotateHalfFreeze;

    /// <summary>
    /// Colour sprite fields must be named exactly like the LineColorType values, because
    /// getFieldByType finds them by name; the lit variants are found as the value name plus
    /// "Light".
    /// </summary>
    public Sprite Blue;
    public Sprite BlueLight;

    public Sprite Red;
    public Sprite RedLight;

    public Sprite Green;
    public Sprite GreenLight;

    public Sprite Yellow;
    public Sprite YellowLight;

    public Sprite Orange;
    public Sprite OrangeLight;

    public Sprite Purpur;
    public Sprite PurpurLight;

    public Sprite Black;
    public Sprite BlackLight;

    /// <summary>
    /// The coloured Transparent variants are looked up by name as "Transparent" plus a colour name;
    /// a failed lookup falls back to the plain Transparent sprite.
    /// </summary>
    public Sprite Transparent;
    public Sprite TransparentBlack;
    public Sprite TransparentRed;
    public Sprite TransparentYellow;
    public Sprite TransparentGreen;
    public Sprite TransparentBlue;
    public Sprite TransparentOrange;
    public Sprite TransparentPurpur;

    /// <summary>
    /// These six Image fields must be named exactly like the LineDirectionType values, since
    /// ClearLines, SetupLines and CheckHighLight resolve them from enum names; each one also needs
    /// a child carrying an Image.
    /// </summary>
    public Image Top;
    public Image Bottom;
    public Image TopRight;
    public Image TopLeft;
    public Image BottomLeft;
    public Image BottomRight;

    public Image highlight;

    /// <summary>
    /// Set while a tweened rotation runs; it blocks taps and long presses until 0.15 s after
    /// OnHexRotationFinished.
    /// </summary>
    bool iAmRotating;

    /// <summary>
    /// Tween length in seconds; the finish callback is scheduled at 90% of it.
    /// </summary>
    private const float HEX_ROTATION_SPEED = 0.25f;

    /// <summary>
    /// Call this before anything else, since every other method reads cellInfo; ClearLines runs
    /// first so lines left from a previous cell's data are hidden.
    /// </summary>
    public void initHex(CellInfo ci)
    {
        ClearLines();
        cellInfo = ci;
        highlight.enabled = false;
        // The highlight is sized 5% larger than the background so it shows as a rim around the
        // tile.
        highlight.rectTransform.sizeDelta = background.rectTransform.GetSize() * 1.05f;
        if (cellInfo != null)
        {
            if (cellInfo.hexInfo == null)
            {
                background.sprite = backgroundEmpty;
                background.color = new Color(255, 255, 255, 0);
            }
            else
            {
                if (cellInfo.hexInfo.@fixed)
                {
                    if (cellInfo.hexInfo.rotationType != RotationType.NoRotate)
                    {
                        background.sprite = backgroundRotateFreeze;
                    }
                    else
                    {
                        background.sprite = backgroundFreeze;
                    }
                    // A fixed hex stops catching raycasts, so no clicks or drags reach it.
                    GetComponent<CanvasGroup>().blocksRaycasts = false;
                }
                else
                {
                    switch (cellInfo.hexInfo.rotationType)
                    {
                        case RotationType.NoRotate:
                            {
                                background.sprite = backgroundNormal;
                                break;
                            }
                        case RotationType.RotateAndMove:
                            {
                                background.sprite = backgroundRotate;
                                break;
                            }
                        case RotationType.RotateNoMove:
                            {
                                background.sprite = backgroundRotateHalfFreeze;
                                break;
                            }
                    }
                }
                // SetupLines also applies the stored rotation without a tween; the highlight check
                // then needs the lines already in place.
                SetupLines();
                CheckHighLight();
            }
        }
        else
        {
            background.enabled = false;
        }
    }

    /// <summary>
    /// Each line is first reset to its base colour sprite and is then lit when the neighbour in
    /// that direction reports the same colour, or Transparent, for that direction. For example, a
    /// Red line whose neighbour returns Red gets RedLight; a Transparent line facing a coloured
    /// neighbour gets the plain Transparent sprite.
    /// </summary>
    public void CheckHighLight()
    {
        BoardCell myCell = transform.parent.GetComponent<BoardCell>();
        if (cellInfo == null || myCell == null)
            return;
        // Empty cells and education cells keep their base sprites.
        if (cellInfo.hexInfo == null || cellInfo.educationFake)
            return;
        foreach (var line in cellInfo.hexInfo.lineColors)
        {
            Image img = getFieldByType<Image>(line.Key.ToString());
            Sprite sprite = getFieldByType<Sprite>(line.Value.ToString());

            img.sprite = sprite;
            LineDirectionType checkingLine = line.Key;
            if (cellInfo.hexInfo.rotationType != RotationType.NoRotate)
            {
                // The lineColors keys are unrotated directions; GetRotatedDirection maps each one
                // to the direction actually used to pick a neighbour.
                checkingLine = cellInfo.hexInfo.GetRotatedDirection(line.Key);
            }
            if (myCell.neighbours.ContainsKey(checkingLine) && myCell.neighbours[checkingLine] != null)
            {
                // An empty neighbour leaves the base sprite in place.
                if (myCell.neighbours[checkingLine].boardHex.cellInfo == null || myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo == null)
                    continue;
                if (line.Value != LineColorType.Transparent && (myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine) == line.Value || myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine) == LineColorType.Transparent))
                {
                    sprite = getFieldByType<Sprite>(line.Value + "Light");
                    img.enabled = true;
                    img.sprite = sprite;
                }
                else
                {
                    if (line.Value == LineColorType.Transparent && myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine) != LineColorType.Transparent)
                    {
                        if (line.Value == LineColorType.Transparent)
                            sprite = Transparent;
                        else
                            sprite = getFieldByType<Sprite>("Transparent" + myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine));
                        if (sprite == null)
                            sprite = Transparent;
                        img.enabled = true;
                        img.sprite = sprite;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false when the hex has no parent BoardCell, and true for empty or education cells.
    /// Otherwise every line must face an existing, non-empty neighbour. Two Transparent sides fail,
    /// equal colours pass, a Transparent side on either end passes, and any other pair fails: Red
    /// against Blue returns false.
    /// </summary>
    public bool CheckCellSolved()
    {
        BoardCell myCell = transform.parent.GetComponent<BoardCell>();

        if (myCell == null)
            return false;

        if (cellInfo == null || cellInfo.educationFake)
            return true;

        if (cellInfo.hexInfo == null)
            return true;

        foreach (var line in cellInfo.hexInfo.lineColors)
        {
            LineDirectionType checkingLine = line.Key;
            if (cellInfo.hexInfo.rotationType != RotationType.NoRotate)
            {
                checkingLine = cellInfo.hexInfo.GetRotatedDirection(line.Key);
            }

            // Unlike CheckHighLight, this indexes neighbours without ContainsKey, so every rotated
            // direction must be present as a key, even if its value is null.
            if (myCell.neighbours[checkingLine] != null)
            {
                if (myCell.neighbours[checkingLine].boardHex.cellInfo == null || myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo == null)
                    return false;

                if (line.Value == LineColorType.Transparent && myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine) == LineColorType.Transparent)
                    return false;

                if (myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine) == line.Value || myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine) == LineColorType.Transparent)
                {
                    // all is perfect
                }
                else
                {

                    if (line.Value == LineColorType.Transparent && myCell.neighbours[checkingLine].boardHex.cellInfo.hexInfo.ColorFor(checkingLine) != LineColorType.Transparent)
                    {
                        continue;
                    }
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The neighbours' lighting depends on this hex's lines, so they are refreshed after it
    /// changes.
    /// </summary>
    public void CheckNeighboursHighLight()
    {
        BoardCell myCell = transform.parent.GetComponent<BoardCell>();
        if (myCell == null)
            return;

        foreach (var neighbour in myCell.neighbours)
        {
            if (neighbour.Value != null && neighbour.Value.boardHex != null)
                neighbour.Value.boardHex.CheckHighLight();
        }
    }

    /// <summary>
    /// An odd multiple of 30 is pushed up to the next multiple of 60: 90 becomes 120, while 60 and
    /// 45 are left unchanged. The background turns by the negative angle, and the lines add the
    /// positive angle to their current angles.
    /// </summary>
    public void SetRotation(float rotVal)
    {
        float resultRot = rotVal;
        if (rotVal % 30 == 0 && rotVal % 60 != 0)
        {
            resultRot += 30;
        }
        background.transform.localEulerAngles = new Vector3(0, 0, -1 * resultRot);

        Vector3 rotation = new Vector3(0, 0, resultRot);
        Top.transform.localEulerAngles += rotation;
        Bottom.transform.localEulerAngles += rotation;
        TopRight.transform.localEulerAngles += rotation;
        TopLeft.transform.localEulerAngles += rotation;
        BottomRight.transform.localEulerAngles += rotation;
        BottomLeft.transform.localEulerAngles += rotation;
    }

    /// <summary>
    /// Each line image is given half the background's width and its full height, then everything is
    /// turned to the stored angle without a tween.
    /// </summary>
    void SetupLines()
    {
        foreach (var line in cellInfo.hexInfo.lineColors)
        {
            Image img = getFieldByType<Image>(line.Key.ToString());
            Sprite sprite = getFieldByType<Sprite>(line.Value.ToString());

            img.enabled = true;
            img.sprite = sprite;
            img.rectTransform.sizeDelta = new Vector2(background.rectTransform.GetWidth() / 2, background.rectTransform.GetHeight());
        }
        RotateToAngle(cellInfo.hexInfo.GetRotationAngle(), false);
    }

    /// <summary>
    /// Uses reflection on public instance fields by exact name, for example "Red" returns the Red
    /// sprite. It returns default (null) when no such field exists, and the cast throws if the
    /// field has a different type.
    /// </summary>
    T getFieldByType<T>(string fieldName)
    {
        FieldInfo info = GetType().GetField(fieldName);
        if (info != null)
            return (T)info.GetValue(this);

        return default(T);
    }

    /// <summary>
    /// Hides each direction image together with its first child image.
    /// </summary>
    void ClearLines()
    {
        string[] lines = Enum.GetNames(typeof(LineDirectionType));
        foreach (var line in lines)
        {
            Image img = getFieldByType<Image>(line);
            if (img != null)
            {
                img.enabled = false;
                img.transform.GetChild(0).GetComponent<Image>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Fades the background to 40% alpha over 0.2 s while dragging, and back to full alpha over 0.5
    /// s afterwards.
    /// </summary>
    void SetTransparent(bool transparent)
    {
        if (transparent)
        {
            background.CrossFadeAlpha(0.4f, 0.2f, false);
        }
        else
        {
            background.CrossFadeAlpha(1f, 0.5f, false);
        }
    }

    /// <summary>
    /// A long press is only started for a rotatable, unfixed hex that is not already rotating.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (cellInfo == null || cellInfo.hexInfo == null || cellInfo.hexInfo.rotationType == RotationType.NoRotate || iAmRotating || cellInfo.hexInfo.@fixed)
            return;

        // The coroutine is started by name so that StopCoroutine with the same string in
        // OnPointerUp and OnPointerExit can cancel it.
        StartCoroutine("OnTouchDown");
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        StopCoroutine("OnTouchDown");
    }

    /// <summary>
    /// While exactly one touch is held, the hex rotates one more step every 0.5 s; with no touches,
    /// touchCount is 0 and the loop ends at once.
    /// </summary>
    IEnumerator OnTouchDown()
    {
        while (Input.touchCount == 1)
        {
            yield return new WaitForSeconds(0.5f);
            {
                cellInfo.hexInfo.RotateNext();
                RotateToAngle(-60);
            }
        }
    }

    /// <summary>
    /// Hint mode takes priority over rotation, and an education cell only closes its panel.
    /// </summary>
    public void OnClick()
    {
        GameView.inst.userMakedFirstTurn = true;

        if (GameView.inst.hintMode)
        {
            UseHint();
            return;
        }

        if (cellInfo != null && cellInfo.educationFake)
        {
            GameView.inst.educationPanel.Close();
            return;
        }

        if (cellInfo == null || cellInfo.hexInfo == null || cellInfo.hexInfo.rotationType == RotationType.NoRotate || iAmRotating || cellInfo.hexInfo.@fixed)
            return;

        // The model rotation advances before the visual turn, so the completion checks see the new
        // direction.
        cellInfo.hexInfo.RotateNext();
        RotateToAngle(-60);
    }

    /// <summary>
    /// With a tween, the angle is added to each line's world z rotation, and iAmRotating is cleared
    /// later by OnHexRotationFinished. Without a tween, the lines turn immediately and the flag is
    /// cleared in place.
    /// </summary>
    public void RotateToAngle(float angle, bool tween = true)
    {
        iAmRotating = true;
        Image[] transforms = new Image[] { Top, TopRight, BottomRight, Bottom, BottomLeft, TopLeft };
        if (tween)
        {
            foreach (var tr in transforms)
            {
                Vector3 resultRotation = tr.transform.rotation.eulerAngles + new Vector3(0, 0, angle);
                LeanTween.rotate(tr.gameObject, resultRotation, HEX_ROTATION_SPEED).setEase(LeanTweenType.easeInOutCubic);
            }
            // The callback runs at 0.225 s, just before the 0.25 s tween ends.
            LeanTween.delayedCall(HEX_ROTATION_SPEED * 0.9f, OnHexRotationFinished);

            AudioController.inst.PlaySound(SoundType.HexDrag);
        }
        else
        {
            foreach (var tr in transforms)
            {
                tr.rectTransform.Rotate(0, 0, angle);
                iAmRotating = false;
            }
        }
    }

    /// <summary>
    /// Highlights are refreshed before the solved check; the board-wide finish check runs only when
    /// this cell is solved.
    /// </summary>
    void OnHexRotationFinished()
    {
        CheckHighLight();
        CheckNeighboursHighLight();
        if (CheckCellSolved())
        {
            if (GameBoard.inst.CheckForFinish())
            {
                // ok you win 
                GameView.inst.FinishGame();
            }
        }
        // The extra 0.15 s keeps taps blocked until the tween has fully ended.
        LeanTween.delayedCall(0.15f, () => { iAmRotating = false; });
    }

    /// <summary>
    /// Hint counters, saving and sound run only when CanUseHint succeeds; the button state is
    /// refreshed either way.
    /// </summary>
    public void UseHint()
    {
        if (CanUseHint())
        {
            PlayerProgressManager.inst.UseOneHintAvailible();
            PlayerProgressManager.inst.RegisterHintUse(GameView.inst.currentLevel.title);
            PlayerProgressManager.inst.SaveCurrentUncompletedGame();
            GameView.inst.HintsCountTextUpdate();
            AudioController.inst.PlaySound(SoundType.HintUse);
        }

        GameView.inst.HintBtnStateCheck();
    }

    /// <summary>
    /// Despite its name, this performs the hint as a side effect, by rotating, fixing or swapping.
    /// The solution entry is found by the parent cell's index.
    /// </summary>
    bool CanUseHint()
    {
        BoardCell myCell = transform.parent.GetComponent<BoardCell>();

        if (CheckForNull())
        {
            return false;
        }

        if (cellInfo.hexInfo.@fixed)
        {
            return false;
        }

        var cellSolutionInfo = GameView.inst.currentLevelInfo.solutionCellsInfo[myCell.cellIndex];

        return CheckSolution(cellSolutionInfo);
    }

    /// <summary>
    /// A RotateNoMove hex is already in its cell, so it only needs rotating.
    /// </summary>
    private bool CheckSolution(CellInfo cellSolutionInfo)
    {
        if (cellInfo.hexInfo.rotationType == RotationType.RotateNoMove)
        {
            RotateHex();
            return true;
        }

        return CheckSolutionMove(cellSolutionInfo);
    }

    private bool CheckSolutionMove(CellInfo cellSolutionInfo)
    {
        if (cellSolutionInfo == null)
        {
            return false;
        }

        // When the solution at this index matches this cell per IsMatchInfo, the hex only needs
        // orienting or fixing; otherwise it must move.
        if (cellInfo.IsMatchInfo(cellSolutionInfo))
        {
            return CheckSolutionMoveMatched(cellSolutionInfo);
        }
        return CheckSolutionMoveNotMatched(cellSolutionInfo);
    }

    private bool CheckSolutionMoveMatched(CellInfo cellSolutionInfo)
    {
        if (cellInfo.hexInfo.rotationType != RotationType.NoRotate)
        {
            RotateHexV2(cellSolutionInfo);
            return true;
        }
        // A matched NoRotate hex just gets frozen in place.
        background.sprite = backgroundFreeze;
        cellInfo.hexInfo.@fixed = true;

        return true;
    }

    private bool CheckSolutionMoveNotMatched(CellInfo cellSolutionInfo)
    {
        // Looks for the cell where this hex belongs but which holds a non-matching hex; when there
        // is none, the hex is fixed only if it already matches.
        var cellToSwap = FindCellToReplace();
        if (cellToSwap == null)
        {
            if (cellInfo.IsMatchInfo(cellSolutionInfo))
            {
                background.sprite = backgroundFreeze;
                cellInfo.hexInfo.@fixed = true;
                return true;
            }
            else
            {
                Debug.Log("cell to swap not found");
                return false;
            }
        }
        SwitchHexes(cellToSwap);

        return true;
    }

    private bool CheckForNull()
    {
        return cellInfo == null || cellInfo.hexInfo == null;
    }

    /// <summary>
    /// Turns the lines by the difference between the Top angle and the current angle: if Top gives
    /// 0 and the current angle is 120, they turn by -120.
    /// </summary>
    private void RotateHex()
    {
        var angleDiff = cellInfo.hexInfo.GetRotationAngle(LineDirectionType.Top) - cellInfo.hexInfo.GetRotationAngle();

        RotateToAngle(angleDiff);
        // currentRotation is set right away, so the highlight checks below already use Top while
        // the tween is still running.
        cellInfo.hexInfo.currentRotation = LineDirectionType.Top;
        CheckHighLight();
        CheckNeighboursHighLight();

        background.sprite = backgroundRotateFreeze;
        cellInfo.hexInfo.@fixed = true;
    }

    private void RotateHexV2(CellInfo cellSolutionInfo)
    {
        var angleDiff = cellInfo.hexInfo.GetRotationAngle(LineDirectionType.Top) - cellInfo.hexInfo.GetRotationAngle();

        RotateToAngle(angleDiff);
        cellInfo.hexInfo.currentRotation = LineDirectionType.Top;

        if (cellInfo.hexInfo.rotationType == RotationType.RotateAndMove)
        {
            // The target cell is the board cell at the first index whose solution entry equals
            // cellSolutionInfo.
            SwitchHexes(GameBoard.inst.GetBoardCell(GameView.inst.currentLevelInfo.solutionCellsInfo.IndexOf(cellSolutionInfo)));
        }
        else
        {
            CheckHighLight();
            CheckNeighboursHighLight();
        }
        background.sprite = backgroundRotateFreeze;
        cellInfo.hexInfo.@fixed = true;
    }

    /// <summary>
    /// Returns the first cell, in solution order, that should hold a hex matching this one but
    /// currently does not; null solution entries are skipped.
    /// </summary>
    private BoardCell FindCellToReplace()
    {
        var solutionCellsInfo = GameView.inst.currentLevelInfo.solutionCellsInfo;
        foreach (var cell in solutionCellsInfo)
        {
            if (cell == null)
            {
                continue;
            }
            if (cellInfo.IsMatchInfo(cell))
            {
                var boardCell = GameBoard.inst.GetBoardCell(GameView.inst.currentLevelInfo.solutionCellsInfo.IndexOf(cell));
                if (!boardCell.boardHex.cellInfo.IsMatchInfo(cell))
                {
                    return boardCell;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Both backgrounds are reparented to the game view's background so they draw above the board
    /// while moving. The boardHex references are swapped immediately, and each hex is tweened to
    /// its new cell over 1 s. At 1 s each background is reparented to its new cell, and at 1.1 s
    /// highlights, fixing and the finish check run.
    /// </summary>
    private void SwitchHexes(BoardCell toCell)
    {
        BoardCell currentCell = transform.parent.GetComponent<BoardCell>();

        background.rectTransform.SetParent(GameView.inst.background.transform);
        toCell.boardHex.background.rectTransform.SetParent(GameView.inst.background.transform);
        toCell.background.rectTransform.SetAsLastSibling();
        currentCell.background.rectTransform.SetAsLastSibling();

        // After this, toCell.boardHex is this hex, and currentCell holds the other one.
        currentCell.boardHex = toCell.boardHex;
        toCell.boardHex = this;

        LeanTween.move(toCell.boardHex.gameObject, toCell.background.rectTransform.position, 1f);
        LeanTween.move(currentCell.boardHex.gameObject, currentCell.background.rectTransform.position, 1f);

        LeanTween.delayedCall(1f, () =>
        {
            background.rectTransform.SetParent(toCell.transform);
            currentCell.boardHex.background.rectTransform.SetParent(currentCell.transform);
        });

        LeanTween.delayedCall(1.1f, () =>
        {
            CheckHighLight();
            currentCell.boardHex.CheckHighLight();
            currentCell.boardHex.CheckNeighboursHighLight();

            // Here toCell.boardHex is this hex, so the NoRotate branch freezes this hex in its new
            // cell.
            if (toCell.boardHex.cellInfo.hexInfo.rotationType == RotationType.NoRotate)
            {
                toCell.boardHex.background.sprite = backgroundFreeze;
                toCell.boardHex.cellInfo.hexInfo.@fixed = true;
                toCell.boardHex.CheckHighLight();
                toCell.boardHex.CheckNeighboursHighLight();
            }
            if (toCell.boardHex.cellInfo.hexInfo.rotationType == RotationType.RotateAndMove)
            {
                // This reads this hex's own cellInfo, which is the same one toCell.boardHex holds.
                var angleDiff = cellInfo.hexInfo.GetRotationAngle(LineDirectionType.Top) - cellInfo.hexInfo.GetRotationAngle();

                RotateToAngle(angleDiff);
                cellInfo.hexInfo.currentRotation = LineDirectionType.Top;

                background.sprite = backgroundRotateFreeze;
                toCell.boardHex.cellInfo.hexInfo.@fixed = true;
                toCell.boardHex.CheckHighLight();
                toCell.boardHex.CheckNeighboursHighLight();
            }

            if (GameBoard.inst.CheckForFinish())
            {
                // ok you win 
                GameView.inst.FinishGame();
            }
        });
    }

    // Drag section
    public static BoardHex draggingHex;
    /// <summary>
    /// The static draggingHex above is non-null only between OnBeginDrag and OnEndDrag. If the
    /// parent is unchanged when the drag ends, the hex snaps back to StartDragPosition; otherwise
    /// it stays where it is and the drag sound plays.
    /// </summary>
    public Vector3 StartDragPosition;
    public Transform StartDragParent;

    /// <summary>
    /// Only NoRotate and RotateAndMove hexes that are not fixed can be dragged.
    /// </summary>
    private bool CantDrag()
    {
        return cellInfo == null || cellInfo.hexInfo == null || cellInfo.hexInfo.rotationType == RotationType.RotateNoMove || cellInfo.hexInfo.@fixed;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (CantDrag())
            return;

        // This check runs after CantDrag, so only a draggable education cell closes the panel.
        if (cellInfo != null && cellInfo.educationFake)
        {
            GameView.inst.educationPanel.Close();
            return;
        }

        GameBoard.inst.isDragging = true;

        draggingHex = this;
        // Raising the parent cell to last sibling makes the dragged hex draw above the other
        // cells.
        transform.parent.SetAsLastSibling();
        StartDragPosition = transform.position;
        StartDragParent = transform.parent;
        // With raycasts off, pointer events pass through to the hexes underneath, which lets
        // OnPointerEnter highlight drop targets.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
        SetTransparent(true);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (GameView.inst.hintMode)
            return;

        if (CantDrag())
            return;

        // The hex follows the pointer's screen position directly.
        transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (StartDragParent == transform.parent)
            transform.position = StartDragPosition;
        else
        {
            if (!CantDrag())
            {
                AudioController.inst.PlaySound(SoundType.HexDrag);
            }
        }
        GameView.inst.userMakedFirstTurn = true;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        SetTransparent(false);
        GameBoard.inst.isDragging = false;
        draggingHex = null;
    }

    /// <summary>
    /// During a drag, a hovered hex is highlighted as a drop target unless it is fixed or
    /// RotateNoMove; empty cells (null hexInfo) are highlighted too.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!GameBoard.inst.isDragging)
            return;

        if (draggingHex != null)
        {
            if (cellInfo.hexInfo != null)
            {
                if (cellInfo.hexInfo.@fixed || cellInfo.hexInfo.rotationType == RotationType.RotateNoMove)
                    return;
            }

            highlight.enabled = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the hex also cancels a long-press rotation in progress.
        StopCoroutine("OnTouchDown");
        highlight.enabled = false;
    }
}
