global using TabTypes = Universal.Enums.TabTypes;
