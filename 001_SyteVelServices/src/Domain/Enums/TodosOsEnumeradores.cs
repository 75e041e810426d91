namespace SyteVel.Services.Domain.Enums
{
    public class BaseParaEnumerador<T>
    {
        public T ID { get; set; }
    }

    /// <summary>
    /// Lists every member of an enum, in declaration order.
    /// </summary>
    public class TodosOsEnumeradores : ITodosOsEnumeradores
    {
        public List<BaseParaEnumerador<T>> ObterTodos<T>() where T : new() =>
            Enum.GetValues(typeof(T)).Cast<T>().Select(x => new BaseParaEnumerador<T> { ID = x }).ToList();
    }
}
