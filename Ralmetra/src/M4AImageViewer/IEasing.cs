namespace M4AImageViewer
{
	/**
	 * Easing function interface.
     * 
     * Each function takes four arguments: 
     * current time (between 0 and the specified duration), 
     * beginning animated value, end animated value and animation duration.
	 */
    public interface IEasing
    {
        /// <summary>
        /// Example: time 0 gives start and time equal to duration gives end.
        /// </summary>
        double EaseOut(double time, double start, double end, double duration);
        double EaseIn(double time, double start, double end, double duration);
        double EaseInOut(double time, double start, double end, double duration);
    }
}
