/*
 * Builds and holds a hexagonal board of cell sockets for one level. InitBoard clears the previous
 * board and creates one BoardCell per slot, column by column. It then initialises each cell from
 * the level's start data, links each cell to its neighbours, updates highlights and rotates the
 * container by the level's rotation. The flattened column-major order of boardCells is the
 * cellIndex order that FillByLevel, GetBoardCell and GetSerializedGameState all rely on. Awake and
 * ResizeIfRotated scale the background rectangles so the board fits the view and still fits when
 * turned by an odd multiple of 30 degrees.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Extensions;

public class GameBoard : Singleton<GameBoard>
{
    public GameObject CellSocketPrefab;
    public Image background;
    public GameObject cellsContainer;
    public RectTransform cellsContainerBackground;
    /// <summary>
    /// Outer list holds columns and inner lists hold rows counted up from row 0; a board of side 3
    /// has columns of 3, 4, 5, 4 and 3 cells.
    /// </summary>
    List<List<BoardCell>> boardCells = new List<List<BoardCell>>();
    /// <summary>
    /// Background magnitude recorded at the end of Awake; ResizeIfRotated compares it, rounded to
    /// int, with the current magnitude to tell whether the ROT_MULT shrink is in effect.
    /// </summary>
    float initSizeDeltaMagn;
    const float ROT_MULT = 0.9f;

    public float sizeMultipler = 1f;
    bool awaked = false;

    public bool isDragging = false;

    /// <summary>
    /// If the board is taller than 70% of the view background, scale it to 65%: a view of 1000 and
    /// a board of 800 give 800 &gt; 700, so sizeMultipler = 650 / 800 = 0.8125. The awaked flag
    /// keeps a second Awake call from shrinking again.
    /// </summary>
    public void Awake()
    {
        if (Singleton<GameView>.inst.background.GetHeight() * 0.7f < background.rectTransform.GetHeight() && !awaked)
        {
            sizeMultipler = Singleton<GameView>.inst.background.GetHeight() * 0.65f / background.rectTransform.GetHeight();

            background.rectTransform.sizeDelta *= sizeMultipler;
            cellsContainerBackground.sizeDelta *= sizeMultipler;
        }
        initSizeDeltaMagn = background.rectTransform.sizeDelta.magnitude;
        awaked = true;
    }

    /// <summary>
    /// The order matters. Cells must exist before FillByLevel reads startCellsInfo, every column
    /// must be in boardCells before FillNeighbours looks cells up, and highlights are checked only
    /// after data and links are set. ResizeIfRotated runs first because CreateCellSocket sizes
    /// hexes from the background width.
    /// </summary>
    public void InitBoard(LevelInfo levelInfo)
    {
        ClearBoard();

        ResizeIfRotated();

        int boardWidth = GetBoardWidth(levelInfo.side);
        int index = 0;

        for (int cel = 0; cel < boardWidth; cel++)
        {
            List<BoardCell> boardColumns = new List<BoardCell>();

            for (int row = 0; row < GetColumnHeigth(cel, levelInfo.side); row++)
            {
                BoardCell cell = CreateCellSocket(cel, row, levelInfo.side, levelInfo.rotation);
                // Indices run up each column and then across, the same order FillByLevel and
                // GetBoardCell walk.
                cell.cellIndex = index++;
                boardColumns.Add(cell);
            }
            boardCells.Add(boardColumns);
        }

        FillByLevel(levelInfo);

        FillNeighbours(levelInfo);

        CheckAllForHighlight();

        cellsContainer.transform.localEulerAngles = new Vector3(0, 0, levelInfo.rotation);

        // True for odd multiples of 30 such as 30, 90 or 150, and false for 0, 60 or 120. For
        // those angles the background gets an extra 30 degrees, so rotation 90 gives -60; any
        // other rotation gives just -rotation.
        if (levelInfo.rotation % 30 == 0 && levelInfo.rotation % 60 != 0)
        {
            cellsContainerBackground.transform.localEulerAngles = new Vector3(0, 0, (-1) * levelInfo.rotation + 30);
        }
        else
        {
            cellsContainerBackground.transform.localEulerAngles = new Vector3(0, 0, (-1) * levelInfo.rotation);
        }
    }

    /// <summary>
    /// Reads the rotation from GameView's current level, not from a parameter, and does nothing
    /// once Awake has shrunk the board. For an odd multiple of 30 it shrinks by ROT_MULT only while
    /// the size is still the initial one, so repeated calls shrink only once. For other angles it
    /// divides by ROT_MULT only while the size differs, which restores the fitted size.
    /// </summary>
    void ResizeIfRotated()
    {
        if (sizeMultipler >= 1)
        {
            if (Singleton<GameView>.inst.currentLevelInfo.rotation % 30 == 0 && Singleton<GameView>.inst.currentLevelInfo.rotation % 60 != 0)
            {//если нужно повернуть на 30 градусов

                if (Mathf.RoundToInt(initSizeDeltaMagn) == Mathf.RoundToInt(background.rectTransform.sizeDelta.magnitude))
                {
                    background.rectTransform.sizeDelta *= ROT_MULT;
                    cellsContainerBackground.sizeDelta *= ROT_MULT;
                }
            }
            else if (Mathf.RoundToInt(initSizeDeltaMagn) != Mathf.RoundToInt(background.rectTransform.sizeDelta.magnitude))
            {//если нужно вернуть в исходное положение
                background.rectTransform.sizeDelta /= ROT_MULT;
                cellsContainerBackground.sizeDelta /= ROT_MULT;
            }
        }
    }

    //Выставить подсветку всем ячейкам на поле
    private void CheckAllForHighlight()
    {
        // Sockets with no boardHex are skipped.
        foreach (List<BoardCell> list in boardCells)
        {
            foreach (BoardCell cell in list)
            {
                if (cell.boardHex != null)
                {
                    cell.boardHex.CheckHighLight();
                }
            }
        }
    }

    //Удаление старой доски 
    private void ClearBoard()
    {
        foreach (List<BoardCell> list in boardCells)
        {
            foreach (var cell in list)
            {
                // DestroyImmediate removes old sockets at once rather than at frame end, so they
                // never sit beside the new ones. Rotations are reset afterwards so new cells are
                // placed unrotated.
                DestroyImmediate(cell.gameObject);
            }
        }

        boardCells.Clear();

        cellsContainer.transform.rotation = Quaternion.identity;
        cellsContainerBackground.transform.rotation = Quaternion.identity;
    }


    /// Заполняет доску по уровню
    public void FillByLevel(LevelInfo levelInfo)
    {
        // startCellsInfo entry i goes to the cell whose cellIndex is i; the list needs at least as
        // many entries as cells.
        int i = 0;
        foreach (List<BoardCell> list in boardCells)
        {
            foreach (BoardCell cell in list)
            {
                cell.Init(levelInfo.startCellsInfo[i]);
                i++;
            }
        }
    }

    //Формирование связи ячеек
    private void FillNeighbours(LevelInfo levelInfo)
    {
        foreach (List<BoardCell> list in boardCells)
        {
            foreach (BoardCell cell in list)
            {
                cell.neighbours[LineDirectionType.Top] = GetCell(cell.cellColumn, cell.cellRow + 1);
                cell.neighbours[LineDirectionType.Bottom] = GetCell(cell.cellColumn, cell.cellRow - 1);

                // Columns up to and including the middle one (side - 1) grow by one cell each, and
                // columns after it shrink, so diagonal row offsets depend on the side. For side 3,
                // column 1 row 0 gets TopLeft (0,0), BottomLeft (0,-1), which resolves to null,
                // TopRight (2,1) and BottomRight (2,0).
                if (cell.cellColumn <= levelInfo.side - 1)
                {
                    cell.neighbours[LineDirectionType.TopLeft] = GetCell(cell.cellColumn - 1, cell.cellRow);
                    cell.neighbours[LineDirectionType.BottomLeft] = GetCell(cell.cellColumn - 1, cell.cellRow - 1);
                }
                else
                {
                    cell.neighbours[LineDirectionType.TopLeft] = GetCell(cell.cellColumn - 1, cell.cellRow + 1);
                    cell.neighbours[LineDirectionType.BottomLeft] = GetCell(cell.cellColumn - 1, cell.cellRow);
                }

                if (cell.cellColumn < levelInfo.side - 1)
                {
                    cell.neighbours[LineDirectionType.BottomRight] = GetCell(cell.cellColumn + 1, cell.cellRow);
                    cell.neighbours[LineDirectionType.TopRight] = GetCell(cell.cellColumn + 1, cell.cellRow + 1);
                }
                else
                {
                    cell.neighbours[LineDirectionType.BottomRight] = GetCell(cell.cellColumn + 1, cell.cellRow - 1);
                    cell.neighbours[LineDirectionType.TopRight] = GetCell(cell.cellColumn + 1, cell.cellRow);
                }
            }
        }
    }


    /// <summary>
    /// A negative or too-large index throws inside the try and returns null, which FillNeighbours
    /// stores as a missing neighbour.
    /// </summary>
    private BoardCell GetCell(int cellColumn, int cellrow)
    {
        try
        {
            List<BoardCell> boardColumn = boardCells[cellColumn];
            BoardCell cell = boardColumn[cellrow];
            return cell;
        }
        catch (Exception)
        {
            //ignore
            return null;
        }
    }

    //Создание нового объекта ячейки и размещение на нужной позиции
    private BoardCell CreateCellSocket(int col, int cel, int side, float rotation)
    {
        //Create Prefab
        GameObject go = Instantiate(CellSocketPrefab);
        BoardCell cellSocket = go.GetComponent<BoardCell>();

        //Initialize Position
        cellSocket.cellRow = cel;
        cellSocket.cellColumn = col;

        // Parenting to cellsContainer lets the container's rotation turn every cell. Scale is
        // reset because SetParent keeps world scale by adjusting local scale.
        cellSocket.background.rectTransform.SetParent(cellsContainer.transform);
        cellSocket.background.rectTransform.localScale = Vector3.one;

        int boardWidth = GetBoardWidth(side);
        
        // A tenth of the width is margin. The rest must hold boardWidth hexes overlapping by a
        // quarter, plus 0.3 of a hex: width 1000 and boardWidth 5 give hexWidth = 900 / 4.05,
        // about 222. Height follows the sprite's aspect ratio.
        float bkWidth = background.rectTransform.rect.width * 0.1f;
        float hexWidth = (background.rectTransform.rect.width - bkWidth) / (boardWidth * 0.75f + 0.3f);
        float hexHeight = hexWidth * cellSocket.background.sprite.textureRect.height / cellSocket.background.sprite.textureRect.width;

        cellSocket.background.rectTransform.sizeDelta = new Vector2(hexWidth, hexHeight);

        Vector2 startPosition = new Vector2(background.rectTransform.rect.xMin + hexWidth * 0.5f + bkWidth / 1.7f, background.rectTransform.rect.yMin - (side - 2) * hexHeight * 0.5f - bkWidth * 2f - 1.2f*boardWidth);

        cellSocket.background.rectTransform.localScale = Vector3.one;
        // Columns are 0.75 of a hex width apart so neighbouring hexes interlock. The term
        // boardWidth - height / 2 lifts shorter columns half a hex per missing cell: 3.5 hex
        // heights for a 3-cell column against 2.5 for the 5-cell middle column.
        cellSocket.background.rectTransform.anchoredPosition = startPosition + new Vector2(hexWidth * col * 0.75f, hexHeight * cel + hexHeight * (boardWidth - GetColumnHeigth(col, side) / 2f));

        cellSocket.boardHex.SetRotation(rotation);




        return cellSocket;
    }


    private int GetBoardWidth(int side)
    {
        return side * 2 - 1;
    }

    private int GetColumnHeigth(int col, int side)
    {
        int boardWidth = GetBoardWidth(side);
        int row = side - 1;
        int step = 1;
        // Starts at side - 1 and adds one per column up to and including col, then subtracts once
        // the count reaches boardWidth. For side 3, columns 0 to 4 give 3, 4, 5, 4 and 3.
        for (int i = 0; i <= col; i++)
        {
            row += step;
            if (row == boardWidth)
            {
                step = -1;
            }
        }

        return row;
    }

    /// Проверка, решены ли все ячейки
    public bool CheckForFinish()
    {
        // Stops at the first unsolved cell; an empty board counts as finished.
        foreach (List<BoardCell> list in boardCells)
        {
            foreach (BoardCell cell in list)
            {
                if (!cell.isSolved())
                {
                    return false;
                }
            }
        }
      
        return true;
    }

    /// <summary>
    /// The flattened order matches cellIndex; an index outside the cell count throws from the list
    /// indexer.
    /// </summary>
    public BoardCell GetBoardCell(int index)
    {
        List<BoardCell> boards = new List<BoardCell>();

        foreach (List<BoardCell> list in boardCells)
        {
            foreach (BoardCell cell in list)
            {
                boards.Add(cell);
            }
        }
        BoardCell res = boards[index];

        return res;

    }

    /// <summary>
    /// Writes one JSON entry per cell in cellIndex order, so position identifies the cell. A cell
    /// without cellInfo gives null, a cell without boardHex gives a CellInfo with null hexInfo, and
    /// any other cell gives its boardHex's cellInfo.
    /// </summary>
    public string GetSerializedGameState()
    {
        List<BoardCell> boards = new List<BoardCell>();

        foreach (List<BoardCell> list in boardCells)
        {
            foreach (BoardCell cell in list)
            {
                boards.Add(cell);
            }
        }
        List<CellInfo> cells = new List<CellInfo>();
        foreach (BoardCell cell in boards)
        {
            if (cell.cellInfo == null)
            { 
                cells.Add(null);
                continue;
            }
            if (cell.boardHex == null)
            {
                cells.Add(new CellInfo()
                {
                    hexInfo = null
                });
                continue;
            }
            cells.Add(cell.boardHex.cellInfo);
        }

        return JsonFx.Json.JsonWriter.Serialize(cells);
    }
}
