/*
 * Describes an edge between two Nodes that raises change notifications and can be stored in the
 * Hilbert tree. Its bounding box spans the Left and Top values of Source and Target, is built on
 * first use, and is kept until SetConnection clears it. SetConnection is the only way to set the
 * endpoints: it removes the transition from the old nodes' edge lists and adds it to the new ones.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using telnelor.GeometryWpf;
using telnelor.GraphWpf.Arrange;

namespace telnelor.GraphWpf
{
	public partial class Transition : NotifyingObject, IHilbertTreeNodeData
	{
		private double _magnitude = 1.0;
		private Brush _brush = new SolidColorBrush(Colors.Black);
		private readonly List<Point> _controlPoints = new List<Point>();
		public int GenericInt;

		internal List<Point> RoutingPoints { get; private set; }
		public ConnectorOrientation SourceOrientation { get; set; }
		public ConnectorOrientation TargetOrientation { get; set; }
		public double Magnitude
		{
			get { return _magnitude; }
			set
			{
				// Notification is raised only when the value actually changes. The same rule holds
				// for every notifying setter here.
				if (!Object.Equals(value, _magnitude))
				{
					_magnitude = value;
					this.OnPropertyChanged("Magnitude");
				}
			}
		}
		public Brush Brush
		{
			get { return _brush; }
			set
			{
				if (!Object.Equals(value, _brush))
				{
					_brush = value;
					this.OnPropertyChanged("Brush");
				}
			}
		}
		public List<Point> ControlPoints { get { return this._controlPoints; } }
		public RoutingStyle RoutingStyle { get; set; }

		public Transition()
		{
			this.RoutingPoints = new List<Point>();
			// The target end defaults to an arrow and routing defaults to two-point vertical. The
			// source style keeps the enum default.
			this.TargetStyle = EndPointStyle.Arrow;
			this.RoutingStyle = RoutingStyle.TwoPointVertical;
		}

		private ComputationalRectangle _boundingBox;

		/// <summary>
		/// For example, source Left 100 and target Left 300 give a centre of 200.
		/// </summary>
		public double GetCenterX()
		{
			if (this._boundingBox == null)
			{
				this.GetBoundingBox();
			}
			return 0.5 * (_boundingBox.L + _boundingBox.R);
		}

		public double GetCenterY()
		{
			if (this._boundingBox == null)
			{
				this.GetBoundingBox();
			}
			return 0.5 * (_boundingBox.B + _boundingBox.T);
		}

		/// <summary>
		/// Uses the nodes' Left and Top corners rather than their sizes. Source (300, 50) and
		/// Target (100, 200) give a box from x 100 to 300 and y 50 to 200. Both endpoints must be
		/// set, which happens in SetConnection.
		/// </summary>
		public ComputationalRectangle GetBoundingBox()
		{
			if (this._boundingBox == null)
			{
				double minX = Math.Min(this.Source.Left, this.Target.Left);
				double maxX = Math.Max(this.Source.Left, this.Target.Left);
				double minY = Math.Min(this.Source.Top, this.Target.Top);
				double maxY = Math.Max(this.Source.Top, this.Target.Top);
				this._boundingBox = new ComputationalRectangle(minX, minY, maxX, maxY);
			}
			return this._boundingBox;
		}

		/// <summary>
		/// Leaves the overlap test to the range shape, run against the cached box.
		/// </summary>
		public ShapeOverlapping Contains(ComputationalShape range)
		{
			if (this._boundingBox == null)
			{
				this.GetBoundingBox();
			}
			return range.Contains(this._boundingBox);
		}

		/// <summary>
		/// Removes an entry only if it is there and adds one only if it is missing, so calling
		/// again with the same nodes leaves one entry in each list.
		/// </summary>
		public void SetConnection(Node source, Node target)
		{
			// remove connections before setting new ones
			if (this.Source != null && this.Source.OutgoingEdges.Contains(this))
			{
				this.Source.OutgoingEdges.Remove(this);
			}
			if (this.Target != null && this.Target.IncomingEdges.Contains(this))
			{
				this.Target.IncomingEdges.Remove(this);
			}

			this.Source = source;
			this.Target = target;
			// The box spans the endpoints, so it is built anew for the new ones.
			this._boundingBox = null;

			// add new connections
			if (!this.Source.OutgoingEdges.Contains(this))
			{
				this.Source.OutgoingEdges.Add(this);
			}
			if (!this.Target.IncomingEdges.Contains(this))
			{
				this.Target.IncomingEdges.Add(this);
			}
		}

		private Node _source;
		/// <summary>
		/// The setter is private, so the endpoints change only through SetConnection.
		/// </summary>
		public Node Source
		{
			get { return this._source; }
			private set
			{
				if (value != this._source)
				{
					this._source = value;
					base.OnPropertyChanged("Source");
				}
			}
		}

		private Node _target;
		public Node Target
		{
			get { return this._target; }
			private set
			{
				if (value != this._target)
				{
					this._target = value;
					base.OnPropertyChanged("Target");
				}
			}
		}


		private EndPointStyle _sourceStyle;
		public EndPointStyle SourceStyle
		{
			get { return this._sourceStyle; }
			set
			{
				if (value != this._sourceStyle)
				{
					this._sourceStyle = value;
					base.OnPropertyChanged("SourceStyle");
				}
			}
		}

		private EndPointStyle _targetStyle;
		public EndPointStyle TargetStyle
		{
			get { return this._targetStyle; }
			set
			{
				if (value != this._targetStyle)
				{
					this._targetStyle = value;
					base.OnPropertyChanged("TargetStyle");
				}
			}
		}


		private Visibility _visibility;
		public Visibility Visibility
		{
			get { return this._visibility; }
			set
			{
				if (value != this._visibility)
				{
					this._visibility = value;
					base.OnPropertyChanged("Visibility");
				}
			}
		}


		private TransitionStyle _transitionStyle;
		public TransitionStyle TransitionStyle
		{
			get { return this._transitionStyle; }
			set
			{
				if (value != this._transitionStyle)
				{
					this._transitionStyle = value;
					base.OnPropertyChanged("TransitionStyle");
				}
			}
		}
	}
}
