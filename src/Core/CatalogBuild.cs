/*
 * Builds a Catalog from ICatalogTables as a lazy enumerator: nothing is read until Steps is
 * iterated, and each yield ends one small unit of work. The passes run in order: drink uses from
 * productions, ask counts from requests, names and descriptions, dish ids from recipe results, and
 * food rows. Then the enumerator waits for the icon index, resolves icon paths and sets Result.
 * True marks progress; false marks only the icon wait.
 */
namespace BrewingHub.Core;

/// <summary>
/// Catalog construction as a pausable job, so the reads are spread over many small
/// steps instead of one long stretch. Each <c>yield</c> is a point where the job may pause.
/// </summary>
public sealed class CatalogBuild
{
    private const int DishIdsFrom = 50000;

    private readonly ICatalogTables _tables;

    public CatalogBuild(ICatalogTables tables)
    {
        _tables = tables;
    }

    /// <summary>
    /// Set when the job has stepped to its end; null while it is still running.
    /// </summary>
    public Catalog? Result { get; private set; }

    public IEnumerable<bool> Steps()
    {
        IReadOnlyList<int> drinkIds = _tables.Drinks;
        var uses = new List<Use>[drinkIds.Count];
        var asks = new int[drinkIds.Count];
        for (int i = 0; i < drinkIds.Count; i++) uses[i] = new List<Use>();

        // What each drink is good for — every step that takes it, with what else that step takes.
        foreach (var (materials, products) in _tables.Productions())
        {
            for (int i = 0; i < drinkIds.Count; i++)
            {
                int id = drinkIds[i];
                // A production counts only when it makes something. Its first product becomes the
                // use and its other materials the companions, so materials [202, 205] making [301]
                // gives drink 202 a Use(301, [205]).
                if (products.Count > 0 && materials.Contains(id))
                    uses[i].Add(new Use(products[0], materials.Where(x => x != id).ToList()));
            }
            yield return true;
        }

        // How often each drink is asked for.
        foreach (IReadOnlyList<int> request in _tables.Requests())
        {
            for (int i = 0; i < drinkIds.Count; i++)
                if (request.Contains(drinkIds[i])) asks[i]++;
            yield return true;
        }

        // Names and descriptions.
        var named = new Dictionary<int, (string Name, string? Icon)>();
        var descriptions = new string[drinkIds.Count];
        for (int tier = 0; tier < drinkIds.Count; tier++)
        {
            Name(named, drinkIds[tier]);
            descriptions[tier] = _tables.Description(drinkIds[tier]);
            yield return true;
            foreach (Use use in uses[tier])
            {
                Name(named, use.MakesId);
                foreach (int withId in use.WithIds) Name(named, withId);
                yield return true;
            }
        }

        // Which ids are dishes: anything a recipe produces.
        var dishes = new HashSet<int>();
        foreach (IReadOnlyList<int> results in _tables.RecipeResults())
        {
            foreach (int id in results) dishes.Add(id);
            yield return true;
        }

        var foods = new List<FoodRow>();
        foreach (FoodRow food in _tables.Foods())
        {
            if (food != null) foods.Add(food);
            yield return true;
        }

        // The one wait: until the icon index is there.
        while (_tables.Icons is null) yield return false;
        IconIndex icons = _tables.Icons ?? IconIndex.Empty;

        var ingredients = new Dictionary<int, Ingredient>();
        foreach (FoodRow food in foods)
        {
            ingredients[food.Id] = new Ingredient(
                food.Id, food.Name, icons.Resolve(food.IconName),
                food.Sat, food.Mood, dishes.Contains(food.Id) || food.Id >= DishIdsFrom,
                food.LifeHours);
        }

        var items = new Dictionary<int, (string Name, string? Icon)>();
        foreach (var (id, info) in named) items[id] = (info.Name, icons.Resolve(info.Icon));
        var drinks = new List<Drink>();
        for (int i = 0; i < drinkIds.Count; i++)
        {
            // Every drink id was named in the third pass, so this lookup finds it.
            var info = items[drinkIds[i]];
            drinks.Add(new Drink(i, drinkIds[i], info.Name, info.Icon,
                descriptions[i], uses[i], asks[i]));
        }
        // Result is set before the last yield, so it is non-null once the enumeration ends.
        Result = new Catalog(ingredients, drinks, items);
        yield return true;
    }

    private void Name(Dictionary<int, (string, string?)> named, int id)
    {
        if (named.ContainsKey(id)) return;
        // The first name stored for an id stays; ids the tables cannot name get Item plus the id
        // and no icon.
        named[id] = _tables.Item(id) ?? ($"Item {id}", null);
    }
}
