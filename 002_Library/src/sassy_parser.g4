parser grammar sassy_parser;

options { tokenVocab = sassy_lexer; }

patch : top_level_statement* EOF ;

top_level_statement
    : patch_declaration
    | import_declaration
    | var_decl
    | stage_def
    | config_creation
    | config_update
    | function_def
    | mixin_def
    | top_level_conditional
    | selection_block
    | top_level_for_loop
    | top_level_each_loop
    | top_level_while_loop
    ;

patch_declaration : '@patch' patch_list ';' ;

patch_list : sassy_string (',' sassy_string)* ;

sassy_string
    : STRING                                    # quoted_string
    | ELEMENT                                   # unquoted_string
    ;

import_declaration : '@use' STRING ';' ;

var_decl
    : VARIABLE ':' expression ';'               # normal_var_decl
    | VARIABLE '+:' expression ';'              # add_var_decl
    | VARIABLE '-:' expression ';'              # subtract_var_decl
    | VARIABLE '/:' expression ';'              # divide_var_decl
    | VARIABLE '*:' expression ';'              # multiply_var_decl
    ;

stage_def
    : '@define-stage' sassy_string ';'              # implicit_stage_def
    | '@define-stage' 'global' sassy_string ';'     # global_stage_def
    | '@define-stage' sassy_string stage_value ';'  # relative_stage_def
    ;

config_creation : '@create-config' sassy_string sassy_string ':' expression ';' ;

config_update
    : '@update-config' sassy_string sassy_string ':' expression ';'    # update_config_full
    | '@update-config' sassy_string ':' expression ';'                 # update_config_label
    ;

stage_value
    : 'before' sassy_string                     # stage_value_before
    | 'after' sassy_string                      # stage_value_after
    ;

function_def : '@function' ELEMENT arg_decl_list function_body ;

mixin_def : '@mixin' ELEMENT arg_decl_list? selector_body ;

top_level_conditional : '@if' expression '{' top_level_statement* '}' top_level_else? ;

top_level_else : top_level_else_else | top_level_else_if ;

top_level_else_else : '@else' '{' top_level_statement* '}' ;

top_level_else_if : '@else-if' expression '{' top_level_statement* '}' top_level_else? ;

selection_block : attributed_selector selector_body ;

attributed_selector : attribute* selector ;

attribute
    : '@require' require_expression             # require_mod
    | '@stage' sassy_string                     # run_at_stage
    | '@new' constructor_arguments              # new_asset
    ;

constructor_arguments : '(' (expression (',' expression)*)? ')' ;

// The selector of a block inside a selector body: the top-level forms, plus child and ensure.
sel_level_selector
    : '(' sel_level_selector ')'                # sel_sub
    | '#' ELEMENT                               # sel_name
    | '#' STRING                                # sel_string_name
    | '.' ELEMENT                               # sel_class
    | '.' STRING                                # sel_string_class
    | '.' ELEMENT ':' '[' expression ']'        # sel_class_capture
    | '.' STRING ':' '[' expression ']'         # sel_string_class_capture
    | ':' ELEMENT                               # sel_ruleset
    | ELEMENT                                   # sel_element
    | STRING                                    # sel_element_string
    | ELEMENT '!'                               # sel_ensure
    | STRING '!'                                # sel_string_ensure
    | '+' ELEMENT                               # sel_add_element
    | '+' STRING                                # sel_add_string_element
    | '~' '#' ELEMENT                           # sel_without_name
    | '~' '#' STRING                            # sel_without_string_name
    | '~' '.' ELEMENT                           # sel_without_class
    | '~' '.' STRING                            # sel_without_string_class
    | '*'                                       # sel_everything
    | sel_level_selector sel_level_selector     # sel_intersection
    | sel_level_selector '>' sel_level_selector # sel_child
    | sel_level_selector ',' sel_level_selector # sel_combination
    ;

selector
    : '(' selector ')'                          # sub_selector
    | '#' ELEMENT                               # name
    | '#' STRING                                # string_name
    | '.' ELEMENT                               # class_selector
    | '.' STRING                                # string_class_selector
    | '.' ELEMENT ':' '[' expression ']'        # class_capture_selector
    | '.' STRING ':' '[' expression ']'         # string_class_capture_selector
    | ':' ELEMENT                               # ruleset_selector
    | ELEMENT                                   # element
    | STRING                                    # string_element
    | '+' ELEMENT                               # add_element
    | '+' STRING                                # add_string_element
    | '~' '#' ELEMENT                           # without_name
    | '~' '#' STRING                            # without_string_name
    | '~' '.' ELEMENT                           # without_class
    | '~' '.' STRING                            # without_string_class
    | '*'                                       # everything
    | selector selector                         # intersection_selector
    | selector ',' selector                     # combination_selector
    ;

selector_body : '{' selector_statement* '}' ;

selector_statement
    : var_decl
    | sel_level_conditional
    | value_modification
    | field_set
    | sel_level_selector selector_body
    | mixin_include
    | mixin_block_include
    | mixin_slot
    | sel_level_for_loop
    | sel_level_each_loop
    | sel_level_while_loop
    ;

sel_level_conditional : '@if' expression selector_body sel_level_else? ;

sel_level_else : sel_level_else_else | sel_level_else_if ;

sel_level_else_else : '@else' selector_body ;

sel_level_else_if : '@else-if' expression selector_body sel_level_else? ;

value_modification
    : '@set' expression ';'                     # set_value
    | '@delete' ';'                             # delete_value
    | '@merge' expression ';'                   # merge_value
    ;

field_set
    : (ELEMENT | STRING) indexer? ':' expression ';'   # normal_field_set
    | (ELEMENT | STRING) indexer? '+:' expression ';'  # add_field_set
    | (ELEMENT | STRING) indexer? '-:' expression ';'  # subtract_field_set
    | (ELEMENT | STRING) indexer? '*:' expression ';'  # multiply_field_set
    | (ELEMENT | STRING) indexer? '/:' expression ';'  # divide_field_set
    ;

indexer
    : '[' expression ']'                        # expression_indexer
    | '[' '*' ']'                               # map_indexer
    ;

// Earlier alternatives bind tighter. ANTLR gives each alternative from `member_call` on a level of
// its own, numbered from 1 at `ternary` upwards; `{Precpred(Context, n)}?<p=n>` also puts an
// operator at n, the level of the last operator of its usual level, so that operators of one usual
// level bind left to right: `a % b * c` is `(a % b) * c`.
expression
    : '(' expression ')'                                    # sub_sub_expression
    | value                                                 # value_reference
    | VARIABLE                                              # variable_reference
    | ELEMENT                                               # local_variable_reference
    | QUOTED_NAME                                           # string_local_variable_reference
    | ELEMENT argument_list                                 # simple_call
    | '@delete'                                             # value_deletion
    | expression ':' ELEMENT argument_list                  # member_call
    | expression ':' ELEMENT ':' ELEMENT argument_list      # member_call_ruleset
    | expression '[' expression ']'                         # indexor
    | '-' expression                                        # negative
    | '+' expression                                        # positive
    | 'not' expression                                      # not
    | expression {Precpred(Context, 12)}?<p=12> '/' expression    # division
    | expression {Precpred(Context, 12)}?<p=12> '*' expression    # multiplication
    | expression '%' expression                             # remainder
    | expression {Precpred(Context, 10)}?<p=10> '-' expression    # subtraction
    | expression '+' expression                             # addition
    | expression {Precpred(Context, 6)}?<p=6> '<' expression     # lesser_than
    | expression {Precpred(Context, 6)}?<p=6> '<=' expression    # lesser_than_equal
    | expression {Precpred(Context, 6)}?<p=6> '>' expression     # greater_than
    | expression '>=' expression                            # greater_than_equal
    | expression {Precpred(Context, 4)}?<p=4> '==' expression    # equal_to
    | expression '!=' expression                            # not_equal_to
    | expression 'and' expression                           # and
    | expression 'or' expression                            # or
    | <assoc=right> expression 'if' expression 'else' expression  # ternary
    ;

value
    : 'true'                                    # boolean_true
    | 'false'                                   # boolean_false
    | NUMBER                                    # number_value
    | STRING                                    # string_value
    | '#' ELEMENT                               # element_string
    | 'null'                                    # none
    | '@function' arg_decl_list function_body   # closure
    | list                                      # list_value
    | obj                                       # object_value
    ;

require_expression
    : '(' require_expression ')'                        # require_sub
    | ELEMENT                                           # require_guid
    | '!' require_expression                            # require_not
    | require_expression '&' require_expression         # require_and
    | require_expression '|' require_expression         # require_or
    ;

list : '[' list_values? ']' ;

list_values : expression (',' expression)* ;

obj : '{' obj_values? '}' ;

obj_values : obj_key ':' expression (',' obj_key ':' expression)* ;

obj_key
    : ELEMENT                                   # literal_key
    | STRING                                    # string_key
    ;

argument_list : '(' (argument (',' argument)*)? ')' ;

argument
    : ELEMENT ':' expression                    # named_argument
    | expression                                # unnamed_argument
    ;

arg_decl_list : '(' (arg_decl (',' arg_decl)*)? ')' ;

arg_decl
    : VARIABLE                                  # argument_without_default
    | VARIABLE ':' expression                   # argument_with_default
    ;

function_body : '{' function_statement* '}' ;

function_statement
    : var_decl
    | fn_level_conditional
    | fn_return
    | for_loop
    | each_loop
    | while_loop
    ;

fn_level_conditional : '@if' expression function_body fn_level_else? ;

fn_level_else : fn_level_else_else | fn_level_else_if ;

fn_level_else_else : '@else' function_body ;

fn_level_else_if : '@else-if' expression function_body fn_level_else? ;

fn_return : '@return' expression ';' ;

mixin_include : '@include' ELEMENT argument_list? ';' ;

mixin_block_include : '@include' ELEMENT argument_list? selector_body ;

mixin_slot : '@content' ';' ;

for_loop
    : '@for' VARIABLE 'from' expression 'to' expression function_body       # for_to_loop
    | '@for' VARIABLE 'from' expression 'through' expression function_body  # for_through_loop
    ;

top_level_for_loop
    : '@for' VARIABLE 'from' expression 'to' expression '{' top_level_statement* '}'       # top_level_for_to_loop
    | '@for' VARIABLE 'from' expression 'through' expression '{' top_level_statement* '}'  # top_level_for_through_loop
    ;

sel_level_for_loop
    : '@for' VARIABLE 'from' expression 'to' expression selector_body       # sel_level_for_to_loop
    | '@for' VARIABLE 'from' expression 'through' expression selector_body  # sel_level_for_through_loop
    ;

each_loop : '@each' (VARIABLE ',')? VARIABLE 'in' expression function_body ;

top_level_each_loop : '@each' (VARIABLE ',')? VARIABLE 'in' expression '{' top_level_statement* '}' ;

sel_level_each_loop : '@each' (VARIABLE ',')? VARIABLE 'in' expression selector_body ;

while_loop : '@while' expression function_body ;

top_level_while_loop : '@while' expression '{' top_level_statement* '}' ;

sel_level_while_loop : '@while' expression selector_body ;
