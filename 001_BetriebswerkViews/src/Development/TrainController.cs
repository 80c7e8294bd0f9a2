/*
 * Drives a train by speed step, using three calibration tables per direction: speed step to mm/s,
 * to slip distance in mm, and to km/h. Callers set a km/h target and optionally a stop offset,
 * then call Update once per tick. Each tick first resets the position to zero on a sensor pass,
 * then integrates distance from the current step, then runs the state machine, and finally ramps
 * the step toward its target. While a stop offset is set, ProcessStopLogic takes over every state
 * decision and chooses between full speed, approach speed and braking by comparing the remaining
 * distance with the tabulated slip distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Betriebswerk.Views.Development
{
    /// <summary>
    /// Steuert die Fahrstufe eines Zuges anhand der Messtabellen je Richtung und hält ihn
    /// nach einer vorgegebenen Strecke punktgenau an.
    /// </summary>
    public class TrainController
    {
        /// <summary>
        /// UpdateSpeedStep moves by at most this many steps per tick, so going from step 10 to 20
        /// takes five Update calls.
        /// </summary>
        private const int MaxDeltaSpeedStepPerTick = 2;
        private const double SafetyMarginMm = 0;
        private const int DefaultApproachSpeedStep = 20;
        /// <summary>
        /// Extra distance added to the approach step's slip distance to decide when the approach
        /// phase begins.
        /// </summary>
        private const double ApproachDistanceThresholdMm = 100;
        private const int MinSpeedStep = 0;

        /// <summary>
        /// The outer key is the direction (true = forward, matching _isForward) and the inner map
        /// goes from speed step to mm/s. The table is stored as passed, so later changes by the
        /// caller take effect here.
        /// </summary>
        private readonly Dictionary<bool, Dictionary<int, int>> _mmProSekundeByDirection;
        /// <summary>
        /// Speed step to slip distance in mm. It is treated as the distance covered after the step
        /// is cut to zero.
        /// </summary>
        private readonly Dictionary<bool, Dictionary<int, int>> _durchrutschWegByDirection;
        /// <summary>
        /// Speed step to km/h. It is used both ways: to pick the nearest step for a km/h value and
        /// to report the current km/h.
        /// </summary>
        private readonly Dictionary<bool, Dictionary<int, int>> _kmhByFahrstufeByDirection;

        private int _currentSpeedStep;
        private int _targetSpeedStep;
        private double _targetSpeedKmh;

        /// <summary>
        /// Millimetres driven since the last sensor pass, Reset or StopAfterDistance. The stop
        /// position below uses the same origin.
        /// </summary>
        private double _currentPositionMm;
        private double? _targetStopPositionMm;

        private bool _isForward;
        private TrainControlState _state;
        private int _approachSpeedStep;
        private int _maxSpeedStep;
        /// <summary>
        /// Slip distance recorded when braking starts. UpdatePosition stops integrating at step 0,
        /// so this amount is added once the step has reached zero.
        /// </summary>
        private double _pendingBrakeDistanceMm;

        public TrainController(Dictionary<bool, Dictionary<int, int>> mmProSekundeByDirection, Dictionary<bool, Dictionary<int, int>> durchrutschWegByDirection, Dictionary<bool, Dictionary<int, int>> kmhByFahrstufeByDirection, int approachSpeedStep = DefaultApproachSpeedStep)
        {
            // All three tables must have both a forward and a reverse entry, because every lookup
            // indexes by _isForward without checking.
            if (mmProSekundeByDirection == null || !mmProSekundeByDirection.ContainsKey(true) || !mmProSekundeByDirection.ContainsKey(false))
            {
                throw new ArgumentException("mmProSekundeByDirection muss Einträge für beide Richtungen enthalten.", nameof(mmProSekundeByDirection));
            }

            if (durchrutschWegByDirection == null || !durchrutschWegByDirection.ContainsKey(true) || !durchrutschWegByDirection.ContainsKey(false))
            {
                throw new ArgumentException("durchrutschWegByDirection muss Einträge für beide Richtungen enthalten.", nameof(durchrutschWegByDirection));
            }

            if (kmhByFahrstufeByDirection == null || !kmhByFahrstufeByDirection.ContainsKey(true) || !kmhByFahrstufeByDirection.ContainsKey(false))
            {
                throw new ArgumentException("kmhByFahrstufeByDirection muss Einträge für beide Richtungen enthalten.", nameof(kmhByFahrstufeByDirection));
            }

            _mmProSekundeByDirection = mmProSekundeByDirection;
            _durchrutschWegByDirection = durchrutschWegByDirection;
            _kmhByFahrstufeByDirection = kmhByFahrstufeByDirection;

            _approachSpeedStep = approachSpeedStep;
            // The highest key of the forward mm/s table caps UpdateSpeedStep and
            // SetApproachSpeedStep, with 126 used when that table is empty.
            _maxSpeedStep = (mmProSekundeByDirection[true].Keys.Any()) ? mmProSekundeByDirection[true].Keys.Max() : 126;

            _currentSpeedStep = MinSpeedStep;
            _targetSpeedStep = MinSpeedStep;
            _targetSpeedKmh = 0.0;

            _currentPositionMm = 0;
            _targetStopPositionMm = null;

            _isForward = true;
            _state = TrainControlState.Idle;
        }

        public void SetTargetSpeedKmh(double kmh)
        {
            if (kmh < 0) throw new ArgumentOutOfRangeException(nameof(kmh), "Geschwindigkeit darf nicht negativ sein.");

            _targetSpeedKmh = kmh;
            // The nearest tabulated step for the current direction, so SetDirection must come
            // first. The branches below give Accelerating when this step is higher, Idle when it
            // is zero and not higher, and Cruising otherwise.
            _targetSpeedStep = FindSpeedStepForKmh(kmh);

            if (_targetSpeedStep > _currentSpeedStep)
            {
                _state = TrainControlState.Accelerating;
            }
            else if (_targetSpeedStep < _currentSpeedStep && !_targetStopPositionMm.HasValue)
            {
                _state = TrainControlState.Cruising;
            }
            else if (_targetSpeedStep == MinSpeedStep)
            {
                _state = TrainControlState.Idle;
            }
            else
            {
                _state = TrainControlState.Cruising;
            }
        }

        public void SetTargetStopOffsetMm(double offsetMm)
        {
            if (offsetMm < 0) throw new ArgumentOutOfRangeException(nameof(offsetMm), "Offset darf nicht negativ sein.");
            // Only stores the offset. The next Update hands control to ProcessStopLogic, which
            // measures from the current position origin.
            _targetStopPositionMm = offsetMm;
        }

        public void ClearTargetStopPosition()
        {
            _targetStopPositionMm = null;
            // The state returns to normal control only from the two stop states, choosing Cruising
            // when the train is still moving.
            if (_state == TrainControlState.Stopped || _state == TrainControlState.BrakingToStop)
            {
                _state = (_currentSpeedStep > MinSpeedStep) ? TrainControlState.Cruising : TrainControlState.Idle;
            }
        }

        public void SetDirection(bool forward)
        {
            // This switches which table half every later lookup uses, including position
            // integration. The target step is not recomputed.
            _isForward = forward;
        }

        public void SetApproachSpeedStep(int speedStep)
        {
            if (speedStep < MinSpeedStep || speedStep > _maxSpeedStep) throw new ArgumentOutOfRangeException(nameof(speedStep));
            _approachSpeedStep = speedStep;
        }

        public void Update(double deltaTimeSeconds, bool sensorPassed)
        {
            // The reset comes before integration, so the distance of this tick is counted from the
            // sensor.
            if (sensorPassed)
            {
                _currentPositionMm = 0;
            }

            // This uses the step from before this tick's ramp, so a change in speed shows in
            // position one tick later.
            UpdatePosition(deltaTimeSeconds);
            UpdateStateMachine();
            UpdateSpeedStep();
        }

        public void EmergencyStop()
        {
            // The stop offset is kept, so if one is set, the next Update evaluates it again in
            // ProcessStopLogic.
            _currentSpeedStep = MinSpeedStep;
            _targetSpeedStep = MinSpeedStep;
            _targetSpeedKmh = 0.0;
            _state = TrainControlState.Stopped;
        }

        /// <summary>
        /// Direction and approach step survive a Reset.
        /// </summary>
        public void Reset()
        {
            _currentSpeedStep = MinSpeedStep;
            _targetSpeedStep = MinSpeedStep;
            _targetSpeedKmh = 0.0;
            _currentPositionMm = 0;
            _targetStopPositionMm = null;
            _pendingBrakeDistanceMm = 0;
            _state = TrainControlState.Idle;
        }

        public void DriveAndStopAfter(double speedKmh, double distanceMm, bool forward = true)
        {
            // Order matters: Reset clears the old stop target, and the direction is set before the
            // km/h lookup picks a step.
            Reset();
            SetDirection(forward);
            SetTargetSpeedKmh(speedKmh);
            SetTargetStopOffsetMm(distanceMm);
        }

        /// <summary>
        /// Überträgt den aktuellen Lokzustand und weist direkt einen Exakthalt aus der aktuellen Fahrt an.
        /// </summary>
        public void StopAfterDistance(double currentSpeedKmh, double distanceMm, bool forward = true)
        {
            _isForward = forward;
            _currentPositionMm = 0;
            _targetStopPositionMm = distanceMm;
            _pendingBrakeDistanceMm = 0;

            // The running step is estimated as the tabulated step nearest the given km/h for the
            // direction set above. The target equals it, so no ramp happens until ProcessStopLogic
            // intervenes.
            _currentSpeedStep = FindSpeedStepForKmh(currentSpeedKmh);
            _targetSpeedStep = _currentSpeedStep;
            _targetSpeedKmh = currentSpeedKmh;
            _state = TrainControlState.Cruising;
        }

        public int GetCurrentSpeedStep() => _currentSpeedStep;
        public double GetCurrentPositionMm() => _currentPositionMm;
        public TrainControlState GetState() => _state;
        public bool IsForward() => _isForward;
        public int GetTargetSpeedStep() => _targetSpeedStep;

        public double GetCurrentSpeedKmh()
        {
            return GetKmhFromSpeedStep(_currentSpeedStep);
        }

        public double? GetDistanceToTargetMm()
        {
            if (!_targetStopPositionMm.HasValue) return null;
            // Floored at zero once the train has passed the stop point.
            return Math.Max(MinSpeedStep, _targetStopPositionMm.Value - _currentPositionMm);
        }

        public double GetCurrentBrakeDistanceMm()
        {
            return GetBrakeDistance(_currentSpeedStep);
        }

        /// <summary>
        /// For example, 300 mm/s over a 0.05 s tick adds 15 mm. At step 0 nothing is added, which
        /// is why the slip distance is applied separately.
        /// </summary>
        private void UpdatePosition(double deltaTimeSeconds)
        {
            if (_currentSpeedStep <= MinSpeedStep) return;

            double distancePerSecond = GetDistancePerSecond(_currentSpeedStep);
            double deltaDistance = distancePerSecond * deltaTimeSeconds;

            _currentPositionMm += deltaDistance;
        }

        private void UpdateStateMachine()
        {
            // While a stop target exists, the switch below is skipped entirely. Approaching and
            // BrakingToStop change only through ProcessStopLogic.
            if (_targetStopPositionMm.HasValue)
            {
                ProcessStopLogic();
                return;
            }

            switch (_state)
            {
                case TrainControlState.Idle:
                    if (_targetSpeedStep > MinSpeedStep)
                    {
                        _state = TrainControlState.Accelerating;
                    }
                    break;

                case TrainControlState.Accelerating:
                    if (_currentSpeedStep >= _targetSpeedStep)
                    {
                        _state = TrainControlState.Cruising;
                    }
                    break;

                case TrainControlState.Cruising:
                    if (_currentSpeedStep < _targetSpeedStep)
                    {
                        _state = TrainControlState.Accelerating;
                    }
                    else if (_targetSpeedStep == MinSpeedStep)
                    {
                        _state = TrainControlState.Idle;
                    }
                    break;

                case TrainControlState.Stopped:
                    if (_targetSpeedStep > MinSpeedStep)
                    {
                        _state = TrainControlState.Accelerating;
                    }
                    break;

                case TrainControlState.Approaching:
                case TrainControlState.BrakingToStop:
                    break;
            }
        }

        private void ProcessStopLogic()
        {
            double distanceToTarget = _targetStopPositionMm!.Value - _currentPositionMm;

            // Within 5 mm of the target, the step is forced to zero at once, bypassing the ramp.
            if (distanceToTarget <= 5.0) 
            {
                _targetSpeedStep = MinSpeedStep;
                _currentSpeedStep = MinSpeedStep;
                _state = TrainControlState.Stopped;
                return;
            }

            // The previous tick's UpdateSpeedStep has already cut the step to zero, so this branch
            // books the recorded slip distance as travelled and marks the train stopped.
            if (_state == TrainControlState.BrakingToStop && _currentSpeedStep == MinSpeedStep)
            {
                _currentPositionMm += _pendingBrakeDistanceMm;
                _targetSpeedStep = MinSpeedStep;
                _state = TrainControlState.Stopped;
                return;
            }

            double brakeFromCurrent = GetBrakeDistance(_currentSpeedStep);
            double brakeFromApproach = GetBrakeDistance(_approachSpeedStep);

            // Example: the target is at 500 mm, the position is 330 mm, and the current step's
            // slip distance is 180 mm. The remaining 170 mm is at most 180, so braking starts. At
            // 300 mm, 200 mm remain, and with an approach slip distance of 40 mm the test below is
            // 200 ≤ 140, which fails, so full speed is kept.
            if (distanceToTarget <= brakeFromCurrent)
            {
                _pendingBrakeDistanceMm = brakeFromCurrent;
                _targetSpeedStep = MinSpeedStep;
                _state = TrainControlState.BrakingToStop;
            }
            else if (distanceToTarget <= ApproachDistanceThresholdMm + brakeFromApproach)
            {
                // The approach step never exceeds the step for the requested speed, so a slow
                // train is not sped up before stopping.
                _targetSpeedStep = Math.Min(_approachSpeedStep, FindSpeedStepForKmh(_targetSpeedKmh));
                _state = TrainControlState.Approaching;
            }
            else
            {
                _targetSpeedStep = FindSpeedStepForKmh(_targetSpeedKmh);
                if (_currentSpeedStep < _targetSpeedStep)
                {
                    _state = TrainControlState.Accelerating;
                }
                else
                {
                    _state = TrainControlState.Cruising;
                }
            }
        }

        private void UpdateSpeedStep()
        {
            // Once current equals target, nothing changes, even in BrakingToStop.
            if (_currentSpeedStep == _targetSpeedStep) return;

            if (_state == TrainControlState.BrakingToStop)
            {
                // Braking drops straight to step 0 in one tick instead of ramping.
                _currentSpeedStep = MinSpeedStep;
                return;
            }

            // Example: with current step 7 and target 0, the delta is clamped to -2, giving step
            // 5. The result always stays between 0 and _maxSpeedStep.
            int delta = Math.Clamp(_targetSpeedStep - _currentSpeedStep, -MaxDeltaSpeedStepPerTick, MaxDeltaSpeedStepPerTick);
            _currentSpeedStep = Math.Clamp(_currentSpeedStep + delta, MinSpeedStep, _maxSpeedStep);
        }

        /// <summary>
        /// Returns the key whose km/h value is closest to the target. On a tie, the first pair in
        /// dictionary enumeration order wins because the comparison is strict. A target of zero or
        /// less, or an empty table, gives step 0.
        /// </summary>
        public int FindSpeedStepForKmh(int targetKmh, bool forward)
        {
            if (targetKmh <= 0) return MinSpeedStep;

            Dictionary<int, int> map = _kmhByFahrstufeByDirection[forward];
            if (!map.Any()) return MinSpeedStep;

            int bestStep = MinSpeedStep;
            int minDiff = int.MaxValue;

            foreach (KeyValuePair<int, int> kvp in map)
            {
                int diff = Math.Abs(kvp.Value - targetKmh);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    bestStep = kvp.Key;
                }
            }
            return bestStep;
        }

        private int FindSpeedStepForKmh(double targetKmh)
        {
            // Math.Round uses round-half-to-even here, so 2.5 km/h becomes 2 before the lookup.
            // The current direction's table is used.
            return FindSpeedStepForKmh((int)Math.Round(targetKmh), _isForward);
        }

        /// <summary>
        /// An exact key returns its value. Otherwise the value is interpolated linearly between the
        /// neighbouring keys and held at the first or last entry outside the table's range.
        /// Example: with 10→20 km/h and 20→40 km/h, step 15 gives 20 + 0.5 × 20 = 30 km/h.
        /// </summary>
        private double GetKmhFromSpeedStep(int speedStep)
        {
            if (speedStep <= MinSpeedStep) return 0.0;

            Dictionary<int, int> map = _kmhByFahrstufeByDirection[_isForward];

            if (map.TryGetValue(speedStep, out int exactVal))
            {
                return exactVal;
            }

            List<int> steps = map.Keys.OrderBy(s => s).ToList();
            if (!steps.Any()) return MinSpeedStep;

            if (speedStep < steps.First()) return map[steps.First()];
            if (speedStep > steps.Last()) return map[steps.Last()];

            int low = steps.Last(s => s <= speedStep);
            int high = steps.First(s => s >= speedStep);

            if (low == high) return map[low];

            double kmhLow = map[low];
            double kmhHigh = map[high];
            double ratio = (double)(speedStep - low) / (high - low);

            return kmhLow + ratio * (kmhHigh - kmhLow);
        }

        /// <summary>
        /// The same exact-key, interpolation and end-clamping scheme as GetKmhFromSpeedStep,
        /// applied to the mm/s table of the current direction.
        /// </summary>
        private double GetDistancePerSecond(int speedStep)
        {
            if (speedStep <= MinSpeedStep) return 0.0;

            Dictionary<int, int> map = _mmProSekundeByDirection[_isForward];

            if (map.TryGetValue(speedStep, out int exactSpeed))
            {
                return exactSpeed;
            }

            List<int> steps = map.Keys.OrderBy(s => s).ToList();
            if (!steps.Any()) return MinSpeedStep;

            if (speedStep < steps.First()) return map[steps.First()];
            if (speedStep > steps.Last()) return map[steps.Last()];

            int low = steps.Last(s => s <= speedStep);
            int high = steps.First(s => s >= speedStep);

            if (low == high) return map[low];

            double vLow = map[low];
            double vHigh = map[high];
            double ratio = (double)(speedStep - low) / (high - low);

            return vLow + ratio * (vHigh - vLow);
        }

        /// <summary>
        /// The same lookup scheme on the slip-distance table. Step 0 or below yields zero distance.
        /// </summary>
        private double GetBrakeDistance(int speedStep)
        {
            if (speedStep <= MinSpeedStep) return MinSpeedStep;

            Dictionary<int, int> map = _durchrutschWegByDirection[_isForward];

            if (map.TryGetValue(speedStep, out int exactDistance))
            {
                return exactDistance;
            }

            List<int> steps = map.Keys.OrderBy(s => s).ToList();
            if (!steps.Any()) return MinSpeedStep;

            if (speedStep < steps.First()) return map[steps.First()];
            if (speedStep > steps.Last()) return map[steps.Last()];

            int low = steps.Last(s => s <= speedStep);
            int high = steps.First(s => s >= speedStep);

            if (low == high) return map[low];

            double distLow = map[low];
            double distHigh = map[high];
            double ratio = (double)(speedStep - low) / (high - low);

            return distLow + ratio * (distHigh - distLow);
        }
    }
}
