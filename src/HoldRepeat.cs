namespace SliderSens
{
    // Hold timing for the fine adjustment: the first move happens at once, the next after
    // 0.4s, and then every 100ms while the direction stays held.
    //
    // Kept apart from the game types on purpose: this is only the hold timing.
    internal struct HoldRepeat
    {
        internal const float FirstDelay = 0.4f;
        internal const float Interval = 0.1f;

        int _direction;
        float _timer;

        // Takes this frame's direction, -1 / 0 / 1, and the unscaled time since the last frame;
        // true means the held direction moves a step this frame.
        internal bool Tick(int direction, float deltaTime)
        {
            // _timer is left as it is; the next press is a new direction anyway, which sets the
            // timer again.
            if (direction == 0)
            {
                // Nothing held: whatever time had built up doesn't accrue.
                _direction = 0;
                return false;
            }

            // A new direction, or the opposite one, counts as the first move of it.
            if (direction != _direction)
            {
                _direction = direction;
                _timer = FirstDelay;
                return true;
            }

            _timer -= deltaTime;
            if (_timer > 0f)
                return false;
            // Starts again from Interval, and any overshoot is dropped. For example, at 60 fps
            // (about 0.0167s a frame), the second step comes after about 24 frames and then one
            // every 6 to 7 frames.
            _timer = Interval;
            return true;
        }

        /// <summary>
        /// The timer is left as it is; the next Tick with a direction treats it as a first move and
        /// sets it.
        /// </summary>
        internal void Reset() => _direction = 0;
    }
}
