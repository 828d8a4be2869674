/*
 * Holds the battle's wind direction and speed and pushes changes to subscribed observers. Create
 * fixes the speed range and the requested mode. A fixed mode keeps one direction, while Variable
 * picks a random direction at once and lets Update re-roll direction, speed and the next interval,
 * then notify all observers. Create notifies nobody, but Subscribe sends the current state
 * immediately, so observers added after Create still see its values.
 */
namespace Scorched.Scenes.Battle
{
    using System;
    using System.Collections.Generic;
    using CyviLin.Util;
    using UnityEngine;

    public class Wind : MonoBehaviour
    {
        /// <summary>
        /// Member order matters: random picks start at index 1, so Variable is never chosen as an
        /// actual direction.
        /// </summary>
        public enum Direction
        {
            Variable,
            None,
            Left,
            Right
        }

        public float speed { get; private set; }
        public Direction direction { get; private set; }
        /// <summary>
        /// This is the mode requested in Create; direction is the wind blowing now.
        /// </summary>
        private Direction realDirection;
        private float minimum;
        private float maximum;

        /// <summary>
        /// Both start at 0, so with Variable the first Update after Create re-rolls the wind at
        /// once whenever Time.time is above zero.
        /// </summary>
        private float timeForChange;
        private float lastTime;

        private List<IWindObserver> observers;

        private void Awake()
        {
            this.direction = Direction.None;
            this.speed = 0.0f;
            this.observers = new List<IWindObserver>();
        }

        private void Update()
        {
            if (this.realDirection != Direction.Variable)
            {
                return;
            }

            if (Time.time - this.lastTime > this.timeForChange)
            {
                // new wind
                this.direction = (Direction)Rnd.Range(1, Enum.GetNames(typeof(Direction)).Length);

                if (this.direction == Direction.None)
                {
                    this.speed = 0;
                }
                else
                {
                    this.speed = Rnd.Range(this.minimum, this.maximum);
                }

                // The next change comes 50 to 100 seconds later.
                this.timeForChange = Rnd.Range(50, 100);
                this.lastTime = Time.time;

                this.NotifyAll();
            }
        }

        public void Create(float minimum, float maximum, Direction direction)
        {
            this.realDirection = direction;
            this.minimum = minimum;
            this.maximum = maximum;
            // Speed is drawn even when the direction ends up None; a calm wind then drops it to
            // zero, as in Update.
            this.speed = Rnd.Range(minimum, maximum);

            if (direction == Direction.Variable)
            {
                this.direction = (Direction)Rnd.Range(1, Enum.GetNames(typeof(Direction)).Length);
            }
            else
            {
                this.direction = direction;
            }

            // A None direction forces speed to zero, even though a speed was drawn above.
            if (this.direction == Direction.None)
            {
                this.speed = 0;
            }
        }

        public void Subscribe(IWindObserver observer)
        {
            this.observers.Add(observer);
            // A new observer gets the current wind at once, rather than waiting for the next
            // change.
            observer.WindChangeNotifiction(this);
        }

        private void NotifyAll()
        {
            foreach (var observer in this.observers)
            {
                observer.WindChangeNotifiction(this);
            }
        }

        public override string ToString()
        {
            return "Wind(Direction: " + this.direction + ", Speed: " + this.speed + ")";
        }
    }
}
