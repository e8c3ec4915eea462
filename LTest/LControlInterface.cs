using SkiaSharp;
using Xamarin.Forms;

namespace LTest
{
  public enum BoxSide
  {
    Top = 0,
    Left,
    Bottom,
    Right,
  }

  public enum IndeterminateProgBarStyle
  {
    HorizontalProgress = 0,
    DiagonalMirror,
  }

  public enum GaugeType
  {
    EmptyExternalLine = 0,
    EmptyCenteredLine,
  }

  /// <summary>
  /// The per-member comments describe Fill and AspectFill in ways that may not match the drawing
  /// code, so check that code before relying on them.
  /// </summary>
  public enum StretchMode
  {
    AspectFit = 0,     // 가로세로 비율 그대로, 컨트롤 영역안에 이미지가 꽉차도록    
    AspectFill,        // 이미지 비율 고려하지 않고 꽉차게
    Fill, // 가로세로 비율을 무시하고 그림의 좌측상단 1/3에서 가운데를 구하여 가로 또는 세로에서 클리핑 해서 컨트롤에 꽉차게
    None,              // the frame at its own size, centred
  }

  public enum StrokeCap
  {
    Butt = 0,
    Square,
    Round,
  }

  public enum TriangleType
  {
    Down = 0,
    Standing,
  }

  // http://www.fantom-xp.com/tools/roundedcorners.php
  // 아래 사이트에서 모양을 확인하고 고르면 좋음
  public enum RoundedRectCornerMode
  {
    CornerValue = 0,
    HalfHeightCorner,
    CircleBoth,
    CircleLeft,
    CircleRight,
  }

  public enum MultistateShapeType
  {
    Circle = 0,
  }

  public enum MultistateShapeOrientation
  {
    Horizontal = 0,
    Vertical,
  }

  public enum LSliderOrientation
  {
    Horizontal = 0,
    Vertical,
  }

  public enum LSliderThumbType
  {
    Circle = 0,
    Square,
    Rectangle,
  }

  /// <summary>
  /// D.7 스위치
  /// http://codemobiles.com/forum/390945
  /// 스위치 유형
  /// </summary>
  public enum LSwitchType
  {
    CheckBox = 0,
    Switch,
  }


  public enum FaderBalanceOrientation
  {
    Horizontal = 0,
    Vertical,
  }

  /// <summary>
  /// LongPress takes value 3 here, while in GestureEvent the value 3 means PanBegan.
  /// </summary>
  public enum MultiStateEvent
  {
    Down = 0,
    UpOutside,
    UpInside,
    LongPress,
  }

  public enum GaugeEvent
  {
    Down = 0,
    UpOutside,
    UpInside,
    LongPress,
    Drag,
    Cancelled = 9,
    GAUGE_PRESS = Down,
    GAUGE_RELEASE = UpInside,
    GAUGE_LONGPRESS = LongPress,
    GAUGE_DRAG = Drag,
  }

  public enum LCheckType
  {
    Fill = 0,
    Check,
    Circle,
  }

  public enum GestureEvent
  {
    Down = 0,
    UpOutside,
    UpInside,
    PanBegan,
    PanUpdated,
    PanEnded,
    MouseOverEnter,
    MouseOverExit,
    Cancelled = 9,
  }

  public enum ScaleGestureEvent
  {
    ScaleBegin = 0,
    ScaleChange,
    ScaleEnd,
    Cancelled = 9,
  }

  /// <summary>
  /// GetCoordinates returns a view's position as a Xamarin.Forms Point.
  /// </summary>
  public interface INativeUtils
  {
    Point GetCoordinates(VisualElement view);
  }

  public interface IImageUtils
  {
    SKBitmap GetSKBitmapFromResources(string imgkey);
  }
}
