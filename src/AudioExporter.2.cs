/*
 * Declares the delegate type for progress callbacks, taking a percentage and a task description.
 */
namespace syleVel
{
    public delegate bool AudioFileProgress(uint percent, string taskDescriptor);
}
