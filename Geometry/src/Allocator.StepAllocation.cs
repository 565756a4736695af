/*
 * Turns one buffered multi-axis segment into a series of device moves, then flushes every device
 * in cells. The moves come in four phases: a speed ramp up, an optional stretch at steady speed, a
 * ramp down, and a last move that puts every axis on its target. The per-axis arrays are indexed
 * in one flat sequence across the devices, in the order cells lists them. The fields lastSpeed and
 * totalLength carry over between calls: lastSpeed caps the next call's starting speed, and both
 * are updated whenever a move is sent at a new whole-number speed.
 */
using System;

namespace Geometry {
	public partial class Allocator {
		/// <summary>
		/// Returns false without moving anything when LastIndex is zero, since every ratio divides
		/// by it. Otherwise it returns true after all phases, even if no device reported a move.
		/// </summary>
		public bool TryAllocate(AxisBuffer buffer) {
			this.CharReader = buffer.Cycles;
			if (buffer.LastIndex == 0) { return false; }
			int leadAxis = 0;
			bool moved = false;
			// traveled holds each axis's running total for this segment; delta holds the increment
			// sent by the current move.
			int[] traveled = new int[activeCount];
			int[] delta = new int[activeCount];
			double[] ratios = new double[activeCount];
			// Frame counts divided by 60 give the speeds. speedStep is both the ramp-up increment
			// and the ramp-down decrement.
			double baseSpeed = buffer.RemainingFrames / 60d;
			double accelSpeed = buffer.AccelFrames / 60d;
			double cruiseSpeed = buffer.ConstantFrames / 60d;
			double speedStep = buffer.DecelFrames / 60d;
			// Each ratio is the axis target over LastIndex. leadAxis becomes the last axis whose
			// ratio is exactly 1, or stays 0 if there is none. Example: Targets {200, 100} with
			// LastIndex 200 give ratios {1, 0.5} and leadAxis 0.
			for (int k = 0; k < activeCount; k++) {
				ratios[k] = (double)buffer.Targets[k] / (double)buffer.LastIndex;
				if (ratios[k] == 1d) { leadAxis = k; }
			}
			double limit = baseSpeed;
			double speed = accelSpeed;
			// This value stands only until a move is sent at a new whole-number speed.
			totalLength = buffer.RemainingFrames / (buffer.LastIndex * buffer.StartPosition);
			// The start speed is accelSpeed, or speedStep when accelSpeed is zero, and it never
			// exceeds a positive lastSpeed.
			if (speed == 0d) { speed = speedStep; }
			if (lastSpeed > 0d) {
				if (lastSpeed < speed) { speed = lastSpeed; }
			}
			// When StepCount covers the whole segment, the ramp aims at cruiseSpeed instead of
			// baseSpeed.
			if (buffer.StepCount == buffer.LastIndex) { limit = cruiseSpeed; }
			// rampSteps is ApplyTrig's result divided by speedStep. stepSize divides StepCount by
			// rampSteps, and a second ApplyTrig result is used when stepSize comes out below 1.
			double rampSteps = ArcSegment.ApplyTrig(limit - speed, 576, 532) / speedStep;
			double stepSize = 0d;
			if (rampSteps > 0d) { stepSize = buffer.StepCount / rampSteps; }
			if (stepSize < 1d) { stepSize = ArcSegment.ApplyTrig(limit - speed, 586, 542) / speedStep; }
			double sumSquares = 0d;
			int maxDelta = 0;
			// The ramp-up runs only when StepCount is positive and larger than one step.
			if (buffer.StepCount > 0 && stepSize < buffer.StepCount) {
				int[] limits = new int[activeCount];
				for (int v = 0; v < activeCount; v++) {
					if (buffer.Targets[v] > 0) {
						// Deltas follow each axis's ratio so the axes stay in proportion: stepSize
						// 10 with ratios {1, 0.5} gives about {10, 5}.
						delta[v] = (int)Waypoint.RoundValue(stepSize * ratios[v], 30, 82);
					} else { delta[v] = 0; }
					limits[v] = MarkerComparer.MinOf(buffer.Targets[v], buffer.StepCount, 417, 479);
				}
				bool overflow = false;
				// Each pass sends one move, then raises speed by speedStep until it passes limit.
				while (speed <= limit) {
					for (int x = 0; x < activeCount; x++) {
						if (buffer.Targets[x] > 0) {
							// This break leaves only the axis check; the overflow flag carries the
							// result.
							if (traveled[x] + delta[x] > limits[x]) { overflow = true; break; }
						}
					}
					// When a full step would pass a limit, the lead axis's remaining distance to
					// StepCount is shared out by ratio. Each share is capped at that axis's
					// distance to its target. If no axis can move, overflow stays set and the ramp
					// ends.
					if (overflow) {
						double remaining = buffer.StepCount - traveled[leadAxis];
						if (remaining < 1d) { break; }
						for (int z = 0; z < activeCount; z++) {
							if (buffer.Targets[z] > 0) {
								delta[z] = (int)Polyline3D.Min(Waypoint.RoundValue(remaining * ratios[z], 750, 674), buffer.Targets[z] - traveled[z], 900, 974);
								if (delta[z] > 0) {
									traveled[z] += delta[z];
									overflow = false;
								}
							}
						}
						if (overflow) { break; }
					} else {
						for (int axis = 0; axis < activeCount; axis++) {
							if (buffer.Targets[axis] > 0) { traveled[axis] += delta[axis]; }
						}
					}
					int index = 0;
					moved = false;
					sumSquares = 0d;
					maxDelta = 0;
					// index walks the flat arrays across devices. An absolute-positioning device
					// gets origin plus traveled; any other device gets the delta. Both are scaled
					// by buffer.Positions.
					foreach (MotionDevice device in cells) {
						int deviceDelta = 0;
						int[] positions = new int[device.GetAxisCount()];
						for (int axis = 0; axis < device.GetAxisCount(); axis++) {
							if (buffer.Targets[index] > 0) {
								if (device.UsesAbsolutePositioning()) {
									positions[axis] = (origins[index] + traveled[index]) * buffer.Positions[index];
								} else {
									positions[axis] = delta[index] * buffer.Positions[index];
								}
								sumSquares += delta[index] * delta[index] / columns[index].Scale;
								deviceDelta = ItemPickerView.MaxOf(deviceDelta, delta[index], 544, 553);
							}
							index++;
						}
						// In this phase a device is sent a move only when one of its own axes has
						// a nonzero delta.
						maxDelta = Math.Max(maxDelta, deviceDelta);
						if (deviceDelta > 0) { moved |= device.MoveAxesTo(leadAxis, positions, (int)speed); }
					}
					// Example: lastSpeed 12, a square root of 5 and maxDelta 10 give totalLength =
					// 12 * 60 * 5 / 10 = 360.
					if (moved) {
						if ((int)speed != lastSpeed) {
							if ((int)speed > 0) {
								lastSpeed = (int)speed;
								sumSquares = PathGeometry.SquareRoot(sumSquares, 839, 836);
								totalLength = lastSpeed * 60d * sumSquares / maxDelta;
							}
						}
					}
					speed += speedStep;
				}
			}
			// Covers the stretch from where the ramp-up stopped to CurrentStep, as one move at the
			// current speed, capped per axis at its target.
			if (buffer.StepCount < buffer.LastIndex && buffer.StepCount < buffer.CurrentStep) {
				double rest = buffer.CurrentStep - traveled[leadAxis];
				for (int axis = 0; axis < activeCount; axis++) {
					if (buffer.Targets[axis] > 0) {
						delta[axis] = (int)Waypoint.RoundValue(rest * ratios[axis], 540, 592);
						if (traveled[axis] + delta[axis] > buffer.Targets[axis]) { delta[axis] = buffer.Targets[axis] - traveled[axis]; }
						traveled[axis] += delta[axis];
					}
				}
				int index = 0;
				sumSquares = 0d;
				maxDelta = 0;
				moved = false;
				foreach (MotionDevice device in cells) {
					int[] positions = new int[device.GetAxisCount()];
					for (int axis = 0; axis < device.GetAxisCount(); axis++) {
						if (buffer.Targets[index] > 0) {
							if (device.UsesAbsolutePositioning()) {
								positions[axis] = (origins[index] + traveled[index]) * buffer.Positions[index];
							} else {
								positions[axis] = delta[index] * buffer.Positions[index];
							}
							sumSquares += delta[index] * delta[index] / columns[index].Scale;
							maxDelta = ItemPickerView.MaxOf(maxDelta, delta[index], 26, 19);
						}
						index++;
					}
					if (maxDelta > 0) { moved |= device.MoveAxesTo(leadAxis, positions, (int)speed); }
				}
				if (moved) {
					if ((int)speed != lastSpeed) {
						if ((int)speed > 0) {
							lastSpeed = (int)speed;
							sumSquares = PathGeometry.SquareRoot(sumSquares, 391, 388);
							totalLength = lastSpeed * 60d * sumSquares / maxDelta;
						}
					}
				}
			}
			// The ramp-down runs only when CurrentStep ends before LastIndex.
			if (buffer.CurrentStep < buffer.LastIndex) {
				bool exceeded = false;
				// With CurrentStep zero and no earlier speed on record, the ramp-down starts from
				// baseSpeed.
				if (buffer.CurrentStep == 0) {
					if (lastSpeed == 0d) { speed = baseSpeed; }
				}
				limit = AngleMath.Max(cruiseSpeed, speedStep, 25, 123);
				rampSteps = ArcSegment.ApplyTrig(speed - limit, 585, 541) / speedStep;
				stepSize = 0d;
				// The steps are spread over the lead axis's distance still left to LastIndex.
				if (rampSteps > 0d) { stepSize = (buffer.LastIndex - traveled[leadAxis]) / rampSteps; }
				if (stepSize < 1d) { stepSize = ArcSegment.ApplyTrig(speed - limit, 535, 579) / speedStep; }
				// If stepSize stays below 1, there is no ramp-down and speed falls back to
				// lastSpeed.
				if (stepSize >= 1d) {
					for (int axis = 0; axis < activeCount; axis++) {
						delta[axis] = (int)Waypoint.RoundValue(stepSize * ratios[axis], 496, 444);
					}
					while (speed >= limit) {
						for (int axis = 0; axis < activeCount; axis++) {
							if (buffer.Targets[axis] > 0) {
								if (traveled[axis] + delta[axis] > buffer.Targets[axis]) { exceeded = true; break; }
							}
						}
						// Any overshoot puts every axis exactly on its target. If no axis had
						// distance left, exceeded stays set and the loop stops before sending
						// anything.
						if (exceeded) {
							for (int axis = 0; axis < activeCount; axis++) {
								if (buffer.Targets[axis] > 0) {
									delta[axis] = buffer.Targets[axis] - traveled[axis];
									if (delta[axis] > 0) {
										traveled[axis] += delta[axis];
										exceeded = false;
									}
								}
							}
						} else {
							for (int axis = 0; axis < activeCount; axis++) {
								if (buffer.Targets[axis] > 0) { traveled[axis] += delta[axis]; }
							}
						}
						if (exceeded) { break; }
						int index = 0;
						sumSquares = 0d;
						maxDelta = 0;
						moved = false;
						foreach (MotionDevice device in cells) {
							int[] positions = new int[device.GetAxisCount()];
							for (int axis = 0; axis < device.GetAxisCount(); axis++) {
								if (buffer.Targets[index] > 0) {
									if (device.UsesAbsolutePositioning()) {
										positions[axis] = (origins[index] + traveled[index]) * buffer.Positions[index];
									} else {
										positions[axis] = delta[index] * buffer.Positions[index];
									}
									sumSquares += delta[index] * delta[index] / columns[index].Scale;
									maxDelta = ItemPickerView.MaxOf(maxDelta, delta[index], 760, 753);
								}
								index++;
							}
							if (maxDelta > 0) { moved |= device.MoveAxesTo(leadAxis, positions, (int)speed); }
						}
						if (moved) {
							if ((int)speed != lastSpeed) {
								if ((int)speed > 0) {
									lastSpeed = (int)speed;
									sumSquares = PathGeometry.SquareRoot(sumSquares, 859, 856);
									totalLength = lastSpeed * 60d * sumSquares / maxDelta;
								}
							}
						}
						// This makes the last pass land exactly on limit. Example: speed 10, step
						// 4, limit 3 runs 10, then 6, then 3. After that the speed drops below
						// limit and is reset to 3.
						if (speed > limit) {
							if (speed - speedStep < limit) { speed = limit + speedStep; }
						}
						speed -= speedStep;
					}
					if (speed < limit) { speed = limit; }
				} else {
					speed = lastSpeed;
				}
			}
			// Any axis still short of its target gets the rest of its distance in one final move.
			bool incomplete = false;
			for (int axis = 0; axis < activeCount; axis++) {
				if (traveled[axis] < buffer.Targets[axis]) { incomplete = true; break; }
			}
			if (incomplete) {
				// Speed drops one more step, unless that would go below cruiseSpeed.
				if (speed - speedStep >= cruiseSpeed) { speed -= speedStep; }
				for (int axis = 0; axis < activeCount; axis++) {
					if (buffer.Targets[axis] > 0) {
						delta[axis] = buffer.Targets[axis] - traveled[axis];
						traveled[axis] += delta[axis];
					}
				}
				int index = 0;
				sumSquares = 0d;
				maxDelta = 0;
				moved = false;
				foreach (MotionDevice device in cells) {
					int[] positions = new int[device.GetAxisCount()];
					for (int axis = 0; axis < device.GetAxisCount(); axis++) {
						if (buffer.Targets[index] > 0) {
							if (device.UsesAbsolutePositioning()) {
								positions[axis] = (origins[index] + traveled[index]) * buffer.Positions[index];
							} else {
								positions[axis] = delta[index] * buffer.Positions[index];
							}
							sumSquares += delta[index] * delta[index] / columns[index].Scale;
							maxDelta = ItemPickerView.MaxOf(maxDelta, delta[index], 120, 113);
						}
						index++;
					}
					if (maxDelta > 0) { moved |= device.MoveAxesTo(leadAxis, positions, (int)speed); }
				}
				if (moved) {
					if ((int)speed != lastSpeed) {
						if ((int)speed > 0) {
							lastSpeed = (int)speed;
							sumSquares = Math.Sqrt(sumSquares);
							totalLength = lastSpeed * 60d * sumSquares / maxDelta;
						}
					}
				}
			}
			// Every device is flushed after the phases, even when no phase sent a move.
			foreach (MotionDevice device in cells) {
				device.FlushBuffers();
			}
			return true;
		}
	}
}
