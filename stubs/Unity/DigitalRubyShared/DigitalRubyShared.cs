// Stand-in for the two types of DigitalRubyShared (Fingers gestures asset) that src/DigitalRubyShared names in
// its delegates but does not hold; nothing else uses them.
namespace DigitalRubyShared {
	public class GestureRecognizer { }

	public struct GestureTouch { }
}
