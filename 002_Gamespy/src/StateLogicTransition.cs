/*
 * Decides whether a state may be left and which state comes next. A transition holds int and float
 * comparisons, each reading a named variable from a StateBehavior through a cached index, plus a
 * list of destinations stored by name. Init gathers both typed lists into one condition array,
 * looks up variable indices and destination states again against the StateMachine, and drops
 * destinations whose name is not found. Value then combines the conditions with AND or OR, and
 * GetDestinationState picks a target. The editing methods change the typed lists and conditionList
 * together, but the array Value reads is rebuilt only by Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StateLogicTransition
{
    /// <summary>
    /// Chooses how Value combines the conditions: AND stops at the first false one, OR at the first
    /// true one.
    /// </summary>
    public enum LogicalOperators
    {
        AND,
        OR,
    }
    public LogicalOperators logicalOp;
    public string transitionName;
    /// <summary>
    /// These two typed lists are the serialized storage; conditionList and the conditions array are
    /// rebuilt from them by Init.
    /// </summary>
    public List<NumericConditionInt> numericConditionsInt;
    public List<NumericConditionFloat> numericConditionsFloat;
    private List<Condition> conditionList;     //This merely serves the purpose of having all the conditionals even if they are different types
    /// <summary>
    /// Snapshot of conditionList taken by Init; it is null until Init runs, so Value must not be
    /// called before that.
    /// </summary>
    private Condition[] conditions;
    public List<DestinationState> destinationStates;

    /// <summary>
    /// Common view of the typed conditions: Value evaluates on each read, and Type tells
    /// RemoveConditionAtIndex which typed list holds the condition.
    /// </summary>
    public interface Condition
    {
        bool Value { get; }
        ConditionTypes Type { get; }
    }

    public enum ConditionTypes
    {
        NumericInt,
        NumericFloat,

        /// <summary>
        /// Placed after the real types, so its value equals the number of types listed above it.
        /// </summary>
        ConditionCount,
    }

    /// <summary>
    /// Shared part of the int and float comparisons: the operator, the owning behavior, the
    /// variable name and the index the value is read through.
    /// </summary>
    [System.Serializable]
    public abstract class NumericCondition : Condition
    {
        //The numbers represent the following: =, !=, <, >, <=, >=
        public enum NumericOperators
        {
            EQUAL,
            NOT_EQUAL,
            LESS,
            GREATER,
            LESS_OR_EQUAL,
            GREATER_OR_EQUAL
        }

        /// <summary>
        /// Must keep the same order as NumericOperators, because GetNumericOperatorsDesc indexes it
        /// with the enum's integer value; for example LESS is 2 and maps to "&lt;".
        /// </summary>
        public static string[] NumericOperatorDesc = new string[]{ "=", "!=", "<", ">", "<=", ">=" };

        public static string GetNumericOperatorsDesc(NumericOperators op)
        {
            return NumericOperatorDesc[(int)op];
        }

        public NumericOperators numericOp;

        public abstract ConditionTypes Type { get; }
        /// <summary>
        /// Evaluated afresh on every read, so it reflects the variable's value at that moment.
        /// </summary>
        public bool Value { get { return Evaluate(); } }

        [HideInInspector]
        public StateBehavior ownerBehavior;
        [HideInInspector]
        public string variableName;
        [HideInInspector]
        public int variableIndex;

        /// <summary>
        /// Binds the condition to a behavior and a variable name and looks up the index at once.
        /// </summary>
        public void Init(StateBehavior behavior, string variable)
        {
            ownerBehavior = behavior;
            variableName = variable;

            RefreshVariableIndex();
        }
        public bool RefreshVariableIndex()
        {
            // The index becomes -1 when there is no owner or the behavior does not return an index
            // for the name; the return value reports whether the lookup succeeded.
            variableIndex = ownerBehavior != null ? ownerBehavior.GetVariableIndex(variableName) : -1;

            return variableIndex != -1;
        }
        /// <summary>
        /// The base class has no comparison of its own and always answers false.
        /// </summary>
        protected virtual bool Evaluate() { return false; }
    }

    [System.Serializable]
    public class NumericConditionInt : NumericCondition
    {
        public int constant;

        public override ConditionTypes Type { get { return ConditionTypes.NumericInt; } }

        /// <summary>
        /// Reads the variable through the cached index and compares it with the constant. Each
        /// operator describes the variable's side, so LESS means variable &lt; constant; for
        /// example variable 3 and constant 5 give 5 &gt; 3, which is true.
        /// </summary>
        protected override bool Evaluate()
        {
            bool val = false;

            int var;
            ownerBehavior.GetNumericVariableValue(variableIndex, out var);

            switch (numericOp)
            {
                case NumericOperators.EQUAL: val = constant == var; break;
                case NumericOperators.NOT_EQUAL: val = constant != var; break;
                case NumericOperators.LESS: val = constant > var; break;
                case NumericOperators.GREATER: val = constant < var; break;
                case NumericOperators.LESS_OR_EQUAL: val = constant >= var; break;
                case NumericOperators.GREATER_OR_EQUAL: val = constant <= var; break;
            }

            // An operator value outside the switch leaves val false.
            return val;
        }

        public override string ToString()
        {
            int var;
            ownerBehavior.GetNumericVariableValue(variableIndex, out var);

            // Produces text such as "(ammo)3 < 5": the variable name in brackets, its current
            // value, the operator symbol and the constant.
            return string.Format("(" + variableName + ")" + var + " " + GetNumericOperatorsDesc(numericOp) + " " + constant);
        }
    }

    [System.Serializable]
    public class NumericConditionFloat : NumericCondition
    {
        public float constant;

        public override ConditionTypes Type { get { return ConditionTypes.NumericFloat; } }

        /// <summary>
        /// Same comparison as the int version but on floats, so EQUAL and NOT_EQUAL test exact
        /// equality of the two float values.
        /// </summary>
        protected override bool Evaluate()
        {
            bool val = false;

            float var;
            ownerBehavior.GetNumericVariableValue(variableIndex, out var);

            switch (numericOp)
            {
                case NumericOperators.EQUAL: val = constant == var; break;
                case NumericOperators.NOT_EQUAL: val = constant != var; break;
                case NumericOperators.LESS: val = constant > var; break;
                case NumericOperators.GREATER: val = constant < var; break;
                case NumericOperators.LESS_OR_EQUAL: val = constant >= var; break;
                case NumericOperators.GREATER_OR_EQUAL: val = constant <= var; break;
            }

            return val;
        }

        public override string ToString()
        {
            float var;
            ownerBehavior.GetNumericVariableValue(variableIndex, out var);

            return string.Format("(" + variableName + ")" + var + " " + GetNumericOperatorsDesc(numericOp) + " " + constant);
        }
    }

    /// <summary>
    /// A possible target of the transition together with its weight. The state reference is not
    /// serialized, so only stateName is kept when saving, and Init looks the state up again by that
    /// name.
    /// </summary>
    [System.Serializable]
    public class DestinationState
    {
        [System.NonSerialized]
        public StateMachineDetails state;
        public string stateName;
        public float stateProbability;

        /// <summary>
        /// Private parameterless constructor; outside code has to use the constructor that takes a
        /// destination and a probability.
        /// </summary>
        private DestinationState() { }
        public DestinationState(StateMachineDetails destination, float probability)
        {
            state = destination;
            stateName = destination.stateName;

            stateProbability = probability;
        }

        /// <summary>
        /// Linear search of the machine's states by name. The first match wins, and false means no
        /// state has that name.
        /// </summary>
        public bool Init(StateMachine stateMachine)
        {
            foreach (StateMachineDetails s in stateMachine.state)
            {
                if (s.stateName == stateName)
                {
                    state = s;

                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Exposes the live list, so changes made through it skip the typed lists and the array that
    /// Value reads.
    /// </summary>
    public List<Condition> Conditions { get { return conditionList; } }
    public List<DestinationState> Destinations { get { return destinationStates; } }
    public LogicalOperators LogicalOp { get { return logicalOp; } set { logicalOp = value; } }

    /// <summary>
    /// Starts with empty lists so the editing methods can add to them; the conditions array stays
    /// null until Init.
    /// </summary>
    public StateLogicTransition()
    {
        numericConditionsInt = new List<NumericConditionInt>();
        numericConditionsFloat = new List<NumericConditionFloat>();

        conditionList = new List<Condition>();

        destinationStates = new List<DestinationState>();
    }

    public void Init(StateMachine stateMachine)
    {
        // Clearing first stops a repeated Init from adding each condition twice.
        if (conditionList != null) conditionList.Clear();
        else conditionList = new List<Condition>();

        // After Init, every int condition comes before every float condition in conditionList,
        // whatever order they were added in.
        foreach (NumericConditionInt n in numericConditionsInt)
        {
            // The cached index is looked up again from the name; the condition is still added when
            // the lookup fails and leaves the index at -1.
            if (!n.RefreshVariableIndex())
            {
            }

            conditionList.Add(n);
        }
        foreach (NumericConditionFloat n in numericConditionsFloat)
        {
            if (!n.RefreshVariableIndex())
            {
            }

            conditionList.Add(n);
        }

        conditions = conditionList.ToArray(); //Replace the list with an array to avoid slow enumeration

        // The i-- after RemoveAt keeps the loop on the entry that slid into the removed slot, so
        // every destination whose name matches no state is removed.
        for (int i = 0; i < destinationStates.Count; i++)
        {
            if (!destinationStates[i].Init(stateMachine))
            {
                destinationStates.RemoveAt(i--);
            }
        }
    }
    /// <summary>
    /// Returns true when there are no conditions. Otherwise it evaluates them in order and stops
    /// early: with AND it returns false at the first false condition, with OR it returns true at
    /// the first true one. For example, OR over false, true, false evaluates two conditions and
    /// returns true.
    /// </summary>
    public bool Value()
    {
        bool val = true;

        int numConditions = conditions.Length;
        for (int i = 0; i < numConditions; i++)
        {
            if (logicalOp == LogicalOperators.AND)
            {
                val = conditions[i].Value;
                if (val == false) break;
            }
            else if (logicalOp == LogicalOperators.OR)
            {
                val = conditions[i].Value;
                if (val == true) break;
            }
        }

        return val;
    }

    /// <summary>
    /// Joins each condition's ToString with commas and adds no trailing comma, so two conditions
    /// give "a,b". It reads conditionList, so it includes conditions added since the last Init.
    /// </summary>
    public string ValuesAsString()
    {
        string str = string.Empty;

        for (int i = 0; i < conditionList.Count; i++)
        {
            str += conditionList[i].ToString();
            if (i < conditionList.Count - 1) str += ",";
        }

        return str;
    }

    /// <summary>
    /// Creates a condition that matches the variable's type, adds it to the typed list and to
    /// conditionList, and returns its position in conditionList. It returns -1 when the index is -1
    /// or the type is neither int nor float. The new condition is not part of the array Value reads
    /// until Init runs again.
    /// </summary>
    public int AddVariableConditional(StateBehavior behavior, int index)
    {
        NumericCondition newCond = null;

        string varName = behavior.GetVariableName(index);

        if (index != -1)
        {
            Type varType = behavior.GetVariableType(index);
            if (varType == typeof(int))
            {
                NumericConditionInt condition = new NumericConditionInt();
                numericConditionsInt.Add(condition);
                newCond = condition;
            }
            else if (varType == typeof(float))
            {
                NumericConditionFloat condition = new NumericConditionFloat();
                numericConditionsFloat.Add(condition);
                newCond = condition;
            }

            if (newCond != null)
            {
                newCond.Init(behavior, varName);
                conditionList.Add(newCond);
            }
        }


        return newCond != null ? conditionList.Count - 1 : -1;
    }
    /// <summary>
    /// Resolves the name to an index, then hands off to the index overload.
    /// </summary>
    public int AddVariableConditional(StateBehavior behavior, string variable)
    {
        int index = behavior.GetVariableIndex(variable);
        return AddVariableConditional(behavior, index);
    }

    /// <summary>
    /// Uses the condition's Type to find the typed list it came from, removes it there, then
    /// removes it from conditionList by position so both lists drop it.
    /// </summary>
    public void RemoveConditionAtIndex(int index)
    {
        Condition cond = conditionList[index];

        if (cond.Type == ConditionTypes.NumericInt)
        {
            numericConditionsInt.Remove(cond as NumericConditionInt);
        }
        else if (cond.Type == ConditionTypes.NumericFloat)
        {
            numericConditionsFloat.Remove(cond as NumericConditionFloat);
        }

        conditionList.RemoveAt(index);
    }

    /// <summary>
    /// Replaces every destination with this single state at probability 1, so GetDestinationState
    /// returns it without a random draw.
    /// </summary>
    public void SetDestinationState(StateMachineDetails state)
    {
        DestinationState newState = new DestinationState(state, 1f);
        if (destinationStates == null) destinationStates = new List<DestinationState>();

        destinationStates.Clear();
        destinationStates.Add(newState);
    }
    /// <summary>
    /// Appends without checking for duplicates; the order of addition is the order
    /// GetDestinationState walks.
    /// </summary>
    public void AddDestinationStateWithProbabiliy(StateMachineDetails state, float probability)
    {
        DestinationState newState = new DestinationState(state, probability);
        if (destinationStates == null) destinationStates = new List<DestinationState>();

        destinationStates.Add(newState);
    }
    public void RemoveDestinationAtIndex(int index)
    {
        destinationStates.RemoveAt(index);
    }
    /// <summary>
    /// Returns null when there are no destinations, or when there are several and none has a
    /// probability above zero. With several, it walks them in a cycle and
    /// stops at the first one whose probability is at least a random draw in [0,1]. Earlier entries
    /// therefore win more often than their probability alone suggests, and one with probability 1
    /// always stops the walk.
    /// </summary>
    public StateMachineDetails GetDestinationState()
    {
        StateMachineDetails newState = null;

        if (destinationStates.Count == 1) //We don't need to do any probability with just one option
        {
            newState = destinationStates[0].state;
        }
        else if (destinationStates.Count > 1 && destinationStates.Exists(d => d.stateProbability > 0f))
        {
            int stateIndex = 0;
            while (newState == null)
            {
                if (UnityEngine.Random.value <= destinationStates[stateIndex].stateProbability)
                {
                    newState = destinationStates[stateIndex].state;
                    break;
                }
                // Wraps back to the first destination after the last, so the walk repeats until
                // some draw succeeds. For example, with probabilities 0.2 and 0.5 the first
                // destination is taken on the first pass with chance 0.2.
                stateIndex = (stateIndex = (stateIndex + 1) % destinationStates.Count);
            }
        }

        return newState;
    }
}
