namespace Lanlefen
{
    // Kinds of quantified values that only the bot and microscope settings interfaces name.

    public abstract class QuantifiedValueLength : QuantifiedValue
    {
    }

    public abstract class QuantifiedValueVelocity : QuantifiedValue
    {
    }

    public abstract class QuantifiedValuePercentage : QuantifiedValue
    {
    }

    public abstract class QuantifiedValueDeflection : QuantifiedValue
    {
    }

    public abstract class QuantifiedValueOptType : QuantifiedValue
    {
    }

    public abstract class QuantifiedSelectionR<T> : QuantifiedValue
    {
    }
}
