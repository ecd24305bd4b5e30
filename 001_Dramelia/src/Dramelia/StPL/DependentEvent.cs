/*
 * Carries one change notice as a source object, an aspect and a parameter, which the public
 * constructor sets and the getters read back; it is the argument StObject.update receives.
 */
using System.Runtime.CompilerServices;
namespace Dramelia.StPL
{
	public class DependentEvent : StObject
	{
		private StObject source;

		private object aspect;

		private object parameter;

		public new DependentEvent Duplicate()
		{
			return (DependentEvent)this.Clone();
		}

		/// <summary>
		/// Copies without taking GlobalLocker or calling postCopy, unlike Duplicate.
		/// </summary>
		public new DependentEvent clone()
		{
			return (DependentEvent)this.MemberwiseClone();
		}

		public DependentEvent(StObject source, object aspect, object parameter)
		{
			this.source = source;
			this.aspect = aspect;
			this.parameter = parameter;
		}

		private DependentEvent()
		{
		}

		public object getAspect()
		{
			return this.aspect;
		}

		public object getParameter()
		{
			return this.parameter;
		}

		public StObject getSource()
		{
			return this.source;
		}
	}
}
