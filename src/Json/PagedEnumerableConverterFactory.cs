/*
 * Reads and writes paged lists as a JSON object with items, pageIndex, pageSize and an optional
 * totalCount. The factory accepts IPagedEnumerable<T> and the concrete paged type. For each item
 * type it builds one converter, which caches the encoded property names and the item converter
 * from the options it was created with.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalnonix.Cms.Json;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Json;

class PagedEnumerableConverterFactory : JsonConverterFactory
{
	public override bool CanConvert(Type typeToConvert)
	{
		if (!typeToConvert.IsGenericType) return false;
		var genericTypeDef = typeToConvert.GetGenericTypeDefinition();
		return genericTypeDef == PagedEnumerable.ConcreteTypeDefinition
			|| genericTypeDef == typeof(IPagedEnumerable<>);
	}

	public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
	{
		var valueType = typeToConvert.GetGenericArguments()[0];
		// The item type is the first generic argument, so IPagedEnumerable<int> yields
		// PagedEnumerableConverter<int>.
		return (JsonConverter)Activator.CreateInstance(typeof(PagedEnumerableConverter<>).MakeGenericType(valueType), args: [options])!;
	}

	class PagedEnumerableConverter<T> : JsonConverter<IPagedEnumerable<T>>
	{
		readonly JsonEncodedText _itemsName;
		readonly JsonEncodedText _pageIndexName;
		readonly JsonEncodedText _pageSizeName;
		readonly JsonEncodedText _totalCountName;
		readonly JsonConverter<T> _itemConverter;
		readonly StringComparer _propertyNameComparer;

		public PagedEnumerableConverter(JsonSerializerOptions options)
		{
			// Names go through the options' naming policy, so with CamelCase PageIndex is written
			// as pageIndex, and without a policy the member name is used as is.
			_itemsName = JsonEncodedText.Encode(options.PropertyNamingPolicy?.ConvertName(nameof(IPagedEnumerable<>.Items)) ?? nameof(IPagedEnumerable<>.Items));
			_pageIndexName = JsonEncodedText.Encode(options.PropertyNamingPolicy?.ConvertName(nameof(IPagedEnumerable<>.PageIndex)) ?? nameof(IPagedEnumerable<>.PageIndex));
			_pageSizeName = JsonEncodedText.Encode(options.PropertyNamingPolicy?.ConvertName(nameof(IPagedEnumerable<>.PageSize)) ?? nameof(IPagedEnumerable<>.PageSize));
			_totalCountName = JsonEncodedText.Encode(options.PropertyNamingPolicy?.ConvertName(nameof(IPagedEnumerable<>.TotalCount)) ?? nameof(IPagedEnumerable<>.TotalCount));
			_itemConverter = (JsonConverter<T>)options.GetConverter(typeof(T));
			// Read compares incoming names with the PascalCase member names, so camelCase input
			// matches only when the options read names case-insensitively.
			_propertyNameComparer = options.PropertyNameCaseInsensitive ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
		}

		public override IPagedEnumerable<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			IEnumerable<T>? items = null;
			// Absent properties fall back to page 0, a page size of 100 and a total count of -1,
			// and absent items fall back to an empty list.
			var pageIndex = 0;
			var pageSize = PagedEnumerable.DefaultPageSize;
			var totalCount = PagedEnumerable.UnknownTotalCount;

			while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
			{
				var propertyName = reader.GetPropertyName();
				if (_propertyNameComparer.Equals(propertyName, nameof(IPagedEnumerable<>.Items)))
					items = reader.GetArray(options, _itemConverter);
				else if (_propertyNameComparer.Equals(propertyName, nameof(IPagedEnumerable<>.PageIndex)))
					pageIndex = reader.GetInt32();
				else if (_propertyNameComparer.Equals(propertyName, nameof(IPagedEnumerable<>.PageSize)))
					pageSize = reader.GetInt32();
				else if (_propertyNameComparer.Equals(propertyName, nameof(IPagedEnumerable<>.TotalCount)))
					totalCount = reader.GetInt32();
			}

			return PagedEnumerable.Create(items ?? [], pageIndex, pageSize, totalCount);
		}

		public override void Write(Utf8JsonWriter writer, IPagedEnumerable<T> value, JsonSerializerOptions options)
		{
			writer.WriteStartObject();

			writer.WritePropertyName(_itemsName);
			writer.WriteStartArray();
			foreach (var item in value.Items)
				_itemConverter.Write(writer, item, options);
			writer.WriteEndArray();

			writer.WriteNumber(_pageIndexName, value.PageIndex);
			writer.WriteNumber(_pageSizeName, value.PageSize);

			// -1 is the value Read uses when totalCount is absent, so it is left out here and a
			// round trip keeps it. For example, page 2 of size 10 with -1 writes
			// {"items":[...],"pageIndex":2,"pageSize":10}.
			if (value.TotalCount != PagedEnumerable.UnknownTotalCount)
				writer.WriteNumber(_totalCountName, value.TotalCount);

			writer.WriteEndObject();
		}
	}
}
